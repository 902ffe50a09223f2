/*
 * Base for help templaters. On construction it loads four HTML format strings from embedded
 * resources whose names the derived class supplies, and it declares the render methods that fill
 * them. HelpPageBuilder holds one templater per instance and calls through these members.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
    public abstract class HelpPageTemplaterBase
    {
        protected string _pageTemplate;
        protected string _subitemTemplate;
        protected string _tocTemplate;
        protected string _framesetTemplate;

        /// <summary>
        /// The abstract path properties are called from here, before the derived constructor body
        /// runs, so overrides must not depend on derived instance fields.
        /// </summary>
        public HelpPageTemplaterBase()
        {
            LoadTemplates();
        }

        protected abstract string FramesetTemplatePath { get; }
        protected abstract string PageTemplatePath { get; }
        protected abstract string SubitemTemplatePath { get; }
        protected abstract string TOCTemplatePath { get; }

        public abstract string RenderPage(string title, string detail, IEnumerable<string> sources, IEnumerable<HelpPageBuilder.SourcesCollection> subitemSources);
        public abstract string RenderSubitem(string topicId, string title, string detail, int level, bool showHeader, HelpTopicCollapsible isCollapsible);
        public abstract string RenderTOC(IEnumerable<TOCItem> contents, string targetPath);
        public abstract string RenderFrameset(string contentUrl);

        /// <summary>
        /// Looks for the resource in the given assembly first and then in the assembly that
        /// contains this class. If neither has it, or if one of the listed exceptions occurs while
        /// reading, the built-in fallback string is returned; the exceptions are logged first.
        /// </summary>
        private string RetrieveTemplate(Assembly assembly, string path)
        {
            try
            {
                using (var s = assembly.GetManifestResourceStream(path) ?? Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
                {
                    if (s != null)
                    {
                        return s.SafeReadToEnd();
                    }
                }
            }
            catch (IOException ioEx)
            {
                LoggingWrapper.Error(string.Format("Error reading help page template {0} {1}",
                    assembly != null ? assembly.FullName : "(null)", path), ioEx);
            }
            catch (BadImageFormatException biEx)
            {
                LoggingWrapper.Error(string.Format("Error reading help page template {0} {1}",
                    assembly != null ? assembly.FullName : "(null)", path), biEx);
            }
            catch (NotImplementedException niEx)
            {
                LoggingWrapper.Error(string.Format("Error reading help page template {0} {1}",
                    assembly != null ? assembly.FullName : "(null)", path),niEx);
            }
            catch (OutOfMemoryException memEx)
            {
                LoggingWrapper.Error(string.Format("Error reading help page template {0} {1}",
                    assembly != null ? assembly.FullName : "(null)", path), memEx);
            }
            catch (InvalidOperationException invEx)
            {
                LoggingWrapper.Error(string.Format("Error reading help page template {0} {1}",
                    assembly != null ? assembly.FullName : "(null)", path),invEx);
            }
            catch (ArgumentException aEx)
            {
                LoggingWrapper.Error(string.Format("Error reading help page template {0} {1}",
                    assembly != null ? assembly.FullName : "(null)", path), aEx);
            }
            // The fallback has three placeholders, which match the page template's title, detail
            // and sources arguments.
            return "<h1>{0}</h1>{1}<hr /><p class='source'>{2}</p>";
        }

        private void LoadTemplates()
        {
            // Uses the assembly of the concrete type, so a subclass in another assembly finds its
            // own templates before the fallback search.
            _pageTemplate = RetrieveTemplate(Assembly.GetAssembly(GetType()), PageTemplatePath);
            _subitemTemplate = RetrieveTemplate(Assembly.GetAssembly(GetType()), SubitemTemplatePath);
            _tocTemplate = RetrieveTemplate(Assembly.GetAssembly(GetType()), TOCTemplatePath);
            _framesetTemplate = RetrieveTemplate(Assembly.GetAssembly(GetType()), FramesetTemplatePath);
        }
    }
}
