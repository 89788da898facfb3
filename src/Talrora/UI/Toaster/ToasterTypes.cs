/*
 * String tags naming toaster kinds, returned by each toaster's ToasterType.
 */
namespace Talrora.UI.Toaster
{
    public static class ToasterTypes
    {
        public static string QUEST = "QUEST";
        public static string ACHIEVEMENT = "ACHIEVEMENT";
        public static string NONE = "NONE";
    }
}
