using System;
using System.Collections.Generic;
using System.Linq;

namespace PrineVia.Client
{
    public class AddressParser
    {
        public const string ProtocolSeparator = "://";

        public string Protocol { get; private set; }

        public string Host { get; private set; }

        public List<string> LocalAddressParts { get; private set; }

        public string Url { get; private set; }

        public static AddressParser Parse(string url)
        {
            var result = new AddressParser();
            result.LocalAddressParts = new List<string>();
            result.Url = url;

            //выделяем протокол
            if (url.IndexOf(ProtocolSeparator) == -1)
                result.Host = url;
            else
            {
                result.Protocol = url.Substring(0, url.IndexOf(ProtocolSeparator));
                // The 3 skipped characters are the length of ProtocolSeparator.
                var parts = url.Substring(url.IndexOf(ProtocolSeparator) + 3).Split('/');
                result.Host = parts[0];
                if (parts.Length > 1)
                    result.LocalAddressParts = parts.Skip(1).ToList();
            }

            return result;
        }

        public string GetLocalAddress()
        {
            return string.Join("/", LocalAddressParts);
        }

        public string GetHostAddress()
        {
            return Protocol + ProtocolSeparator + Host;
        }
    }
}
