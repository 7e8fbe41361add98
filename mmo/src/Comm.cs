/*
 * Holds public static version strings and validates login names: a name passes only if it has 4 to
 * 32 characters and no single quote, percent sign or double quote.
 */
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace mmo
{
    public class Comm
    {
        public static string verGame = "1.0.3";
        public static string verRes = "1.0.0.0";
        public static bool ValidUserId(string loginName)
        {
            if (loginName == null)
                return false;

            // A three-character name such as "abcd" minus one letter fails here, while a
            // four-character one passes.
            if (loginName.Length <= 3)
                return false;

            if (loginName.Length > 32)
                return false;

            if (loginName.IndexOf("'") >= 0)
                return false;

            if (loginName.IndexOf("%") >= 0)
                return false;

            if (loginName.IndexOf('"') >= 0)
                return false;
            
            return true;
        }
    }
};
