using System.IO;
using System.Linq;

namespace com.bratanix
{
    public static class Static
    {
        /// <summary>
        /// Διαγραφή προσωρινού αρχείου, εκτός αν ζητείται η διατήρησή του
        /// </summary>
        public static void DeleteTempFile(string file, bool keep)
        {
            if (!keep)
                File.Delete(file);
        }

        /// <summary>
        /// Αφαιρεί κενά και χαρακτήρες ελέγχου
        /// </summary>
        public static string ClearWhitespace(string s)
            => new string(s.Where(c => !char.IsWhiteSpace(c) && !char.IsControl(c)).ToArray());
    }
}
