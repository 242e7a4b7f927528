using System.Resources;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Localized texts from the library's Messages resources.
    /// </summary>
    public static class I18nHelper
    {
        private static readonly ResourceManager Messages =
            new ResourceManager("PellaRa.LineGene.Algorithms.Models.Messages", typeof(I18nHelper).Assembly);

        public static string GetMessage(string key)
        {
            return Messages.GetString(key);
        }
    }
}
