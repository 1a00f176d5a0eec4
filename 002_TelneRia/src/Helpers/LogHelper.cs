using System;
using System.Collections.Generic;

namespace Telneria.Helpers
{
    public static class LogHelper
    {
        /// <summary>
        /// Starts empty and nothing here adds to it, so D writes nothing until a tag is added.
        /// </summary>
        private static readonly List<String> ALLOWED_DEBUG_TAGS = new List<string>();

        public static void I(string tag, string mex)
        {
            Console.WriteLine($"[INFO][{tag}] {mex}");
        }

        public static void E(string tag, string mex)
        {
            Console.WriteLine($"[ERROR][{tag}] {mex}");
        }

        /// <summary>
        /// Debug lines print only for tags in the allow list; INFO and ERROR always print.
        /// </summary>
        public static void D(string tag, string mex)
        {
            if (ALLOWED_DEBUG_TAGS.Contains(tag))
            {
                Console.WriteLine($"[DEBUG][{tag}] {mex}");
            }
        }
    }
}
