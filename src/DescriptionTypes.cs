/*
 * Defines two IDescriptionType implementations that both report IsLocalized as true and are
 * reached only through their static Instance fields, because their private constructors block
 * creation elsewhere.
 */
namespace PelviMex
{
    /// <summary>
    /// This represents an arbitrary string that has been localized.
    /// </summary>
    public class DisplayedTextDescriptionType : IDescriptionType
    {
        public bool IsLocalized
        {
            get { return true; }
        }

        /// <summary>
        /// Private so that Instance stays the one shared object of this type.
        /// </summary>
        private DisplayedTextDescriptionType() {}

        public static readonly DisplayedTextDescriptionType Instance = new DisplayedTextDescriptionType();
    }

    public class MELDANIXStringKeyDescriptionType : IDescriptionType
    {
        public bool IsLocalized
        {
            get { return true; }
        }

        private MELDANIXStringKeyDescriptionType() { }

        public static readonly MELDANIXStringKeyDescriptionType Instance = new MELDANIXStringKeyDescriptionType();
    }
}
