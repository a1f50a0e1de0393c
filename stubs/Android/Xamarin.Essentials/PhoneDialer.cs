// Stand-in for Xamarin.Essentials.PhoneDialer: dialled numbers are kept in a list the host reads.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Opens the phone dialler.
    /// </summary>
    public static class PhoneDialer
    {
        /// <summary>Numbers dialled so far.</summary>
        public static List<string> Dialled { get; } = new List<string>();

        /// <summary>Opens the dialler with a number.</summary>
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }

            lock (Dialled)
            {
                Dialled.Add(number);
            }
        }
    }
}
