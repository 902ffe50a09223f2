/*
 * Compiles help content from registered assemblies into a folder of static HTML under the data
 * directory, and answers requests for topic URLs and tooltip summaries. Callers register
 * assemblies with ProcessAssembly and then call BuildContent, which does nothing unless HelpBuild
 * reports that some assembly needs an update. Otherwise it loads topics into a HelpRepository,
 * extracts embedded files, writes the TOC and one page per topic, deletes every other file in the
 * folder, records assembly versions and writes the search index. GetTopicUrl then writes a
 * redirect frameset that points at a topic page. One shared instance is exposed through Initialize
 * and Current.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
    public class HelpCompiler
    {
        private static HelpCompiler _current;
        /// <summary>
        /// Replaces any earlier instance. As a side effect it creates the help folder and
        /// initializes the tooltip source.
        /// </summary>
        public static void Initialize(string dataDirectory, ITooltipDataSource tooltipSource)
        {
            _current = new HelpCompiler(dataDirectory, tooltipSource);
        }
        public bool IsInitialized
        {
            get { return _current != null; }
        }
        public static HelpCompiler Current
        {
            get
            {
                if (_current == null) { throw new InvalidOperationException("Call Initialize before using Current"); }
                return _current;
            }
        }

        private const string HELP_DIRECTORY = "help";
        
        private List<Assembly> assemblies = new List<Assembly>();
        /// <summary>
        /// Full paths written during the current build. BuildContent deletes every file in the help
        /// folder that is not listed here.
        /// </summary>
        private List<string> builtFiles = new List<string>();

        private const string GENERAL_TEMPLATE_CODE = "__General__";

        private string _path;
        private HelpRepository repo;
        private HelpPageBuilder builder;
        private HelpBuild buildInfo;
        private HelpSearchIndexer searchIndexer = new HelpSearchIndexer();
        private ITooltipDataSource tooltipDataSource;
        /// <summary>
        /// The help folder is dataDirectory/help and is created if it is absent. The tooltip source
        /// is initialized here and finalized at the end of BuildContent.
        /// </summary>
        public HelpCompiler(string dataDirectory, ITooltipDataSource tooltipDataSource)
        {
            _path = Path.Combine(dataDirectory, HELP_DIRECTORY);
            InitPath();
            this.tooltipDataSource = tooltipDataSource;
            tooltipDataSource.Initialize();
            repo = new HelpRepository();
            buildInfo = new HelpBuild(_path);
        }
        private void InitPath()
        {
            if (!Directory.Exists(_path))
            {
                Directory.CreateDirectory(_path);
            }
        }

        public void ProcessAssembly(Assembly asm)
        {
            assemblies.Add(asm);
        }

        /// <summary>
        /// Returns true as soon as any registered assembly is reported as changed. With no
        /// assemblies registered it returns false, and BuildContent does nothing.
        /// </summary>
        private bool IsBuildNecessary()
        {
            foreach (var asm in assemblies)
            {
                if (buildInfo.NeedsUpdate(asm)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Extracts every embedded resource except .xml, .resources and .rdlc files (compared
        /// case-insensitively) into the help folder. Each file is named from the last two
        /// dot-separated parts of the resource name, so "A.B.Help.style.css" becomes "style.css".
        /// </summary>
        private void SaveAllFilesFrom(Assembly asm)
        {
            foreach (var resourceName in asm.GetManifestResourceNames())
            {
                var resName = resourceName.ToLower();

                if (!resName.EndsWith(".xml") && !resName.EndsWith(".resources") && !resName.EndsWith(".rdlc"))
                {
                    var resNameParts = resourceName.Split('.');
                    var path = string.Format("{0}.{1}", resNameParts[resNameParts.Length - 2], resNameParts[resNameParts.Length - 1]);
                    SaveFile(asm, resourceName, path);
                }
            }
        }
        private void SaveFile(Assembly asm, string path, string filename)
        {
            var saveTo = Path.Combine(_path, filename);

            using (var stream = asm.GetManifestResourceStream(path))
            {
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    File.WriteAllBytes(saveTo, ms.ToArray());
                    builtFiles.Add(saveTo);
                }
            }
        }

        /// <summary>
        /// Writes a single redirect.html frameset that points at the target file URI, so each call
        /// overwrites the previous redirect. HttpUtility.UrlEncode turns spaces into "+", which is
        /// then replaced with "%20": the anchor "my topic" becomes "#my%20topic". Returns the
        /// redirect path, or null when the templater rejects the URL.
        /// </summary>
        private string BuildRedirect(string url, string anchor)
        {
            var saveTo = Path.Combine(_path, "redirect.html");
            var uri = new Uri(url).ToString().Replace("+", "%20");
            var encodedAnchor = (anchor != null) ? System.Web.HttpUtility.UrlEncode(anchor).Replace("+", "%20") : string.Empty;

            if (!string.IsNullOrWhiteSpace(encodedAnchor))
            {
                uri = string.Format("{0}#{1}", uri, encodedAnchor);
            }

            var fsContent = builder.RenderFrameset(uri);
            if (fsContent != null)
            {
                File.WriteAllText(saveTo, fsContent);
                return saveTo;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the same layout as BuildTemplate: id "intro" with a blank template code maps to
        /// help/__General__/intro.html.
        /// </summary>
        public string GetTopicUrl(string templateCode, string id, string anchor = null)
        {
            var code = !string.IsNullOrWhiteSpace(templateCode) ? templateCode : GENERAL_TEMPLATE_CODE;
            var filename = string.Format("{0}.html", id);
            var path = Path.Combine(_path, code, filename);
            return BuildRedirect(path, anchor);
        }

        public HelpSummaryItem GetSummary(string templateCode, string topicId)
        {
            return tooltipDataSource.GetHelpSummaryItem(templateCode, topicId);
        }

        /// <summary>
        /// The order matters. The repository must be loaded before the builder is created. All
        /// pages and the TOC must be added to builtFiles before the sweep, because the sweep
        /// deletes every unlisted file, including pages of topics that no longer exist.
        /// </summary>
        public void BuildContent()
        {
            if (!IsBuildNecessary()) { return; }
            
            foreach (var asm in assemblies)
            {
                repo.LoadAllFrom(asm);
                SaveAllFilesFrom(asm);
            }

            builder = new HelpPageBuilder(repo);
            BuildTOC();

            foreach (var templateCode in repo.GetTemplates())
            {
                BuildTemplate(templateCode);
            }
            foreach (var existingName in Directory.GetFiles(_path, "*.*", SearchOption.AllDirectories))
            {
                if (!builtFiles.Contains(existingName))
                {
                    File.Delete(existingName);
                }
            }
            // Assembly versions are recorded only after all pages are written, so an exception
            // earlier in the build skips this step.
            buildInfo.ResetData();
            foreach (var asm in assemblies)
            {
                buildInfo.RememberAssemblyVersion(asm);
            }
            buildInfo.SaveFile();

            searchIndexer.WriteFile(_path);
            // The indexer is released once its file is written, and the tooltip source is
            // finalized as the last step.
            searchIndexer = null;
            tooltipDataSource.Finalize();
        }

        /// <summary>
        /// Writes each topic of one template to help/code/id.html and adds it to the search index
        /// under the relative path code/id.html. Summaries are stored for tooltips even for
        /// snippet-only topics, which get no page of their own.
        /// </summary>
        private void BuildTemplate(string templateCode)
        {
            var code = !string.IsNullOrWhiteSpace(templateCode) ? templateCode : GENERAL_TEMPLATE_CODE;
            var targetPath = Path.Combine(_path, code);

            if (!Directory.Exists(targetPath))
            {
                Directory.CreateDirectory(targetPath);
            }
            foreach (var topic in repo.GetTopics(templateCode))
            {
                if (!string.IsNullOrWhiteSpace(topic.Summary))
                {
                    tooltipDataSource.StoreHelpSummaryItem(templateCode, topic.ID, new HelpSummaryItem() { Title = topic.Title, Summary = topic.Summary });
                }

                if (topic.SnippetOnly) { continue; }
                var filename = string.Format("{0}.html", topic.ID);
                var saveTo = Path.Combine(targetPath, filename);
                var builtPath = Path.Combine(code, filename);
                var page = builder.RenderTopic(topic.ID, templateCode);
                searchIndexer.Index(builtPath, topic.Title, page);
                File.WriteAllText(saveTo, page);
                builtFiles.Add(saveTo);
            }
        }

        private void BuildTOC()
        {
            var saveTo = Path.Combine(_path, "toc.html");
            File.WriteAllText(saveTo, builder.Templater.RenderTOC(repo.TableOfContents, _path));
            builtFiles.Add(saveTo);
        }

        /// <summary>
        /// Drops the repository and the assemblies after building. The builder is replaced by one
        /// without a repository because BuildRedirect still needs RenderFrameset, and
        /// RenderFrameset does not use the repository.
        /// </summary>
        public void PostBuildCleanup()
        {
            repo = null;
            builder = new HelpPageBuilder(null);
            assemblies = null;
        }
    }
}
