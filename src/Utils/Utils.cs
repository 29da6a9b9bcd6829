/*
 * Small shared pieces: the base of the view models, and the natural order of texts that the sheet
 * lists sort by (digit runs compared by value, so "A2" comes before "A10").
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LanvoRo.Utils
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class StringLogicalComparer
    {
        public static int Compare(string x, string y)
        {
            // Null sorts before any text, and two nulls are equal.
            if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    // Leading zeros are dropped so that digit runs of any length compare by value
                    // without parsing. For example, "007" becomes "7". After that a longer run is
                    // larger, and runs of equal length compare digit by digit.
                    var a = x.Substring(si, i - si).TrimStart('0');
                    var b = y.Substring(sj, j - sj).TrimStart('0');
                    if (a.Length != b.Length) return a.Length.CompareTo(b.Length);
                    var byDigits = string.CompareOrdinal(a, b);
                    if (byDigits != 0) return byDigits;
                    // Equal runs, such as "07" and "7", let the loop go on from just after both
                    // runs.
                    continue;
                }
                // Characters other than digits compare without regard to case.
                var byChar = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                if (byChar != 0) return byChar;
                i++;
                j++;
            }
            // When one text runs out first, the one with more left is larger. If both end
            // together, an ordinal comparison of the whole texts breaks the tie: "a07" sorts
            // before "a7", and "A" before "a". So only identical texts give 0.
            var byRest = (x.Length - i).CompareTo(y.Length - j);
            return byRest != 0 ? byRest : string.CompareOrdinal(x, y);
        }
    }
}

namespace LanvoRo.SheetList
{
    public class AlphanumericComparer : IComparer<string>
    {
        public int Compare(string x, string y) => Utils.StringLogicalComparer.Compare(x, y);
    }
}
