namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Describes a registered Ct algorithm and what a user may edit with it.
    /// </summary>
    public class CtAnalysisAlgInfo
    {
        public CtAnalysisAlgInfo(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string LocalizedName { get; set; }

        public bool CanEditBaseline { get; set; }

        public bool CanEditThreshold { get; set; }
    }
}
