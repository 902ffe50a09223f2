namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
    /// <summary>
    /// Plain object describing an article ID and its associated friendly name
    /// </summary>
    public class ArticleInfo
    {
        public string ID { get; set; }
        public string DisplayName { get; set; }

        /// <summary>
        /// Description of what a declaration data type represents (may be helpful for fields grouping multiple article IDs)
        /// </summary>
        public string SubarticleDescription { get; set; }

        public ArticleInfo(string id, string displayName, string subarticleDescription = null)
        {
            this.ID = id;
            this.DisplayName = displayName;
            this.SubarticleDescription = subarticleDescription;
        }

        public override string ToString()
        {
            if (this.ID != this.DisplayName)
            {
                return string.Format("{0} - {1}", this.ID, this.DisplayName);
            }
            else
            {
                return this.ID;
            }
        }
    }

    /// <summary>
    /// Represents a declaration article, showing optional minimum and maximum.
    /// </summary>
    public class DeclarationArticleInfo : ArticleInfo
    {
        /// <summary>
        /// The minimum number of this declaration type required in a subsmission (may be zero for optional).
        /// </summary>
        public int MinimumRequired { get; set; }

        /// <summary>
        /// The maximum number of this declaration type allowed in a submission (null for no cap).
        /// </summary>
        public int? MaximumAllowable { get; set; }

        public DeclarationArticleInfo(string id, string displayName, int minimum=0, int? maximum=null)
            : base(id, displayName, null)
        {
            this.MinimumRequired = minimum;
            this.MaximumAllowable = maximum;
        }

        public DeclarationArticleInfo(string id, string displayName, string subarticleDescription, int minimum=0, int? maximum=null)
            : base(id, displayName, subarticleDescription)
        {
            this.MinimumRequired = minimum;
            this.MaximumAllowable = maximum;
        }

        public DeclarationArticleInfo(ArticleInfo articleInfo, int minimum=0, int? maximum=null)
            : base(articleInfo.ID, articleInfo.DisplayName, articleInfo.SubarticleDescription)
        {
            this.MinimumRequired = minimum;
            this.MaximumAllowable = maximum;
        }
    }
}
