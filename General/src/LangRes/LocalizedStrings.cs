/*
 * Exposes one static Lang instance through an instance property, so every LocalizedStrings object
 * returns the same resource object.
 */
using General.LangRes;

namespace General.LangRes
{
    public class LocalizedStrings
    {
        public LocalizedStrings() { }

        /// <summary>
        /// Объект-ресурс на основе языка
        /// </summary>

        public Lang Localizedresources { get { return localizedresources; } }

        static Lang localizedresources = new Lang();

    }
}
