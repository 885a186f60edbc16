using System.Collections.Generic;

namespace NSCalendar
{
    public enum NSDateTypes { Gregorian, Persian }

    /// <summary>
    /// Global settings of the translators: the calendar dates are shown in and the shared translation table.
    /// </summary>
    public static class NSTranslatorSettings
    {
        public static NSDateTypes PrimaryDateType = NSDateTypes.Persian;
        internal static Dictionary<string, string> Translations = new Dictionary<string, string>();
    }
}
