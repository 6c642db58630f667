namespace GlobalArmory
{
    /// <summary>Shared settings of the armory screens.</summary>
    public static class GlobalArmory
    {
        /// <summary>NGUI depths at which weapon previews are drawn.</summary>
        public static class Layers
        {
            /// <summary>Weapons shown in the arsenal's crate carousel; the same depth the arsenal controller uses.</summary>
            public const int ArsenalCrate = 13;
        }
    }
}
