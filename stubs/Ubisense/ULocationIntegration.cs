// Stand-in for the location server's integration types: the Tag proxy and its id text form.
using System;
using System.Text;
using Ubisense.UBase;

namespace Ubisense.ULocationIntegration
{
    public class Tag
    {
        /// <summary>The dynamic type name of tag objects.</summary>
        public const string TypeName = "ULocationIntegration::Tag";

        public UInt64 PhysicalId { get; private set; }

        /// <summary>Binds this proxy to the object; false when the object is not a tag.</summary>
        public bool Narrow(UObject obj)
        {
            if (obj == null || obj.DynamicType.Name != TypeName)
                return false;
            PhysicalId = obj.Id;
            return true;
        }

        /// <summary>The id in decimal, zero-padded to groups of three digits (at least four) joined by the separator.</summary>
        public static string ConvertIdToString(UInt64 id, char separator)
        {
            string digits = id.ToString();
            int width = Math.Max(12, (digits.Length + 2) / 3 * 3);
            digits = digits.PadLeft(width, '0');
            var sb = new StringBuilder();
            for (int i = 0; i < width; i += 3)
            {
                if (i > 0)
                    sb.Append(separator);
                sb.Append(digits, i, 3);
            }
            return sb.ToString();
        }

        /// <summary>The id from its text form: the digits, whatever separates them.</summary>
        public static UInt64 ConvertStringToId(string text)
        {
            var digits = new StringBuilder();
            foreach (char c in text)
                if (char.IsDigit(c))
                    digits.Append(c);
            return UInt64.Parse(digits.ToString());
        }
    }
}
