/*
 * Orders search folders by comparing their Title values, for sorting ISearchFolder collections.
 */
using System;
using System.Collections.Generic;

namespace Providers
{
    public class SortFoldersByTitle : IComparer<ISearchFolder>
    {
        public int Compare(ISearchFolder folder1, ISearchFolder folder2)
        { 
            return folder1.Title.CompareTo(folder2.Title);
        }
    }
}
