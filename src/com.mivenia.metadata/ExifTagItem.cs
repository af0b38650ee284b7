/*
 * Plain value type grouping three strings; each stays null until assigned.
 */
using com.mivenia.framework.common;
using System.Windows;

namespace com.mivenia.metadata
{
    public struct ExifTagItem
    {
        public string Group;
        public string Name;
        public string Value;
    }
}
