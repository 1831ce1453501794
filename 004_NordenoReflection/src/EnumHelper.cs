namespace Nordeno.Reflection {
    public static class EnumHelper {
        /// <summary>
        /// Gives the names of the single-bit members that are set in a flags value, the first declared name per bit.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> GetIndividualNames(System.Enum value) {
            bool unsigned64 = System.Enum.GetUnderlyingType(value.GetType()) == typeof(ulong);
            ulong bits = unsigned64 ? System.Convert.ToUInt64(value, System.Globalization.CultureInfo.InvariantCulture) : unchecked((ulong)System.Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture));
            System.Collections.Generic.HashSet<ulong> found = new System.Collections.Generic.HashSet<ulong>();
            foreach (System.Reflection.FieldInfo member in value.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)) {
                ulong bit = unsigned64 ? System.Convert.ToUInt64(member.GetValue(null), System.Globalization.CultureInfo.InvariantCulture) : unchecked((ulong)System.Convert.ToInt64(member.GetValue(null), System.Globalization.CultureInfo.InvariantCulture));
                if ((bit != 0) && ((bit & (bit - 1)) == 0) && ((bits & bit) == bit) && found.Add(bit)) {
                    yield return member.Name;
                }
            }
        }

        /// <summary>
        /// Gives the single-bit values that are set in a flags value, in the order of their declaration.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<System.Enum> GetIndividualFlags(this System.Enum value) {
            foreach (string name in GetIndividualNames(value)) {
                yield return (System.Enum)System.Enum.Parse(value.GetType(), name);
            }
        }
    }
}
