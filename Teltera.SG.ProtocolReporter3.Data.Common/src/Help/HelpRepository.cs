/*
 * Collects help topics and table-of-contents items from XML resources and from direct
 * registration, and answers lookups by id, template code, tag and the current culture. Topic ids,
 * template codes and tags are stored lower-cased, and an empty template code marks the generic
 * topic for an id. Lookups that find no template-specific entry fall back to that generic entry.
 * Table-of-contents fragments either join the root list or attach under an item with a matching
 * ID. That item may come from an earlier file or from a later fragment in the same file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
	public class HelpRepository
	{
		/// <summary>
		/// TOC items keyed by their ID as given, not lower-cased. Later files can attach fragments
		/// under these items.
		/// </summary>
		private Dictionary<string, TOCItem> tocById = new Dictionary<string, TOCItem>();
		/// <summary>
		/// Lower-cased topic id, then lower-cased template code (empty for generic), to the first
		/// TOC item found for that pair.
		/// </summary>
		private Dictionary<string, Dictionary<string, TOCItem>> tocByTopic = new Dictionary<string, Dictionary<string, TOCItem>>();
		/// <summary>
		/// Lower-cased topic id, then lower-cased template code (empty for generic), to the topic.
		/// A later load or registration of the same pair replaces the earlier one.
		/// </summary>
		private Dictionary<string, Dictionary<string, HelpTopic>> topics = new Dictionary<string, Dictionary<string, HelpTopic>>();
		/// <summary>
		/// Lower-cased tag to every topic carrying it, in the order the topics were loaded or
		/// registered.
		/// </summary>
		private Dictionary<string, List<HelpTopic>> topicsByTag = new Dictionary<string, List<HelpTopic>>();

		public HelpRepository()
		{
			TableOfContents = new List<TOCItem>();
		}

		public void LoadAllFrom(Assembly asm)
		{
			foreach(var resource_name in asm.GetManifestResourceNames())
			{
				// Only resources whose names end in ".xml", in any letter case, are loaded.
				if (resource_name.ToLower().EndsWith(".xml"))
				{
					LoadFile(asm, resource_name);
				}
			}
		}

		/// <summary>
		/// Loads topics first and then the table of contents from one resource. A missing resource
		/// or an empty document is ignored. A parse failure is logged as a warning and the file is
		/// skipped.
		/// </summary>
		public void LoadFile(Assembly asm, string path)
		{
			using (var stream = asm.GetManifestResourceStream(path))
			{
				if (stream == null)
				{
					return;
				}

				XDocument doc = null;
				try
				{
					doc = XDocument.Load(stream);
					if (doc.Root == null)
					{
						return;
					}
				}
				catch (XmlException xe)
				{
					LoggingWrapper.Warn(string.Format("Failed parsing XML file {0} from assembly {1}", path, (asm != null) ? asm.FullName : "(null)"), xe);
					return;
				}
				
				// Read the Help Topics...
				var topics = HelpTopic.FromXml(doc.Root);
				if (topics != null)
				{
					foreach (var topic in topics)
					{
						// Topics without an ID cannot be looked up and are dropped.
						if (string.IsNullOrWhiteSpace(topic.ID))
						{
							continue;
						}

						var id = topic.ID.ToLower();
						// A missing template code files the topic as the generic one for its id.
						var templateCode = (!string.IsNullOrWhiteSpace(topic.DataTemplateCode)) ? topic.DataTemplateCode.ToLower() : string.Empty;
						if (!this.topics.ContainsKey(id))
						{
							this.topics[id] = new Dictionary<string, HelpTopic>();
						}
						this.topics[id][templateCode] = topic;

						if (topic.Tags != null)
						{
							foreach (var tag in topic.Tags.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.ToLower()))
							{
								if (!this.topicsByTag.ContainsKey(tag))
								{
									this.topicsByTag.Add(tag, new List<HelpTopic>());
								}
								this.topicsByTag[tag].Add(topic);
							}
						}
					}
				}

				// Read the Table Of Contents...
				var doAfterwards = new List<TOCFragment>();
				// Every item in every fragment, nested ones included, is indexed before the
				// fragment is attached. A fragment can therefore attach under an item that an
				// earlier fragment in this file brought in.
				var toc = TOCFragment.FromXml(doc.Root);
				if (toc != null)
				{
					foreach (var t in toc)
					{
						if (t == null)
						{
							continue;
						}

						// Put all items we can into the ID->TOC dictionary...
						foreach (var item in t.Flattened())
						{
							if (item != null)
							{
								if (item.ID != null)
								{
									// The last item loaded with a given ID wins, across all files.
									tocById[item.ID] = item;
								}

								if (!string.IsNullOrWhiteSpace(item.TopicID))
								{
									var topicID = item.TopicID.ToLower();
									var templateCode = (item.TemplateCode != null) ? item.TemplateCode.ToLower() : string.Empty;
									if (!tocByTopic.ContainsKey(topicID))
									{
										tocByTopic.Add(topicID, new Dictionary<string, TOCItem>());
									}
									if (!tocByTopic[topicID].ContainsKey(templateCode))	// Only the first item will be retained
									{
										tocByTopic[topicID][templateCode] = item;
									}
								}
							}
						}

						// Fragments with no AttachID add their children to the root
						// TableOfContents.
						if (string.IsNullOrWhiteSpace(t.AttachID))
						{
							TableOfContents.AddRange(t.Children);
						}
						else
						{
							if (tocById.ContainsKey(t.AttachID))
							{
								foreach (var child in t.Children)
								{
									tocById[t.AttachID].Children.Add(child);
								}

								foreach (var child in t.Children)
								{
									child.Parent = tocById[t.AttachID];
								}
							}
							else
							{
								// The target ID is not known yet. The fragment is retried after
								// every fragment in this file has been indexed.
								doAfterwards.Add(t);
							}
						}
					}

					// Second pass over deferred fragments. One whose target is still unknown is
					// skipped, and its children go nowhere.
					foreach (var t in doAfterwards)
					{
						if (tocById.ContainsKey(t.AttachID))
						{
							foreach (var child in t.Children)
							{
								tocById[t.AttachID].Children.Add(child);
							}

							foreach (var child in t.Children)
							{
								child.Parent = tocById[t.AttachID];
							}
						}
					}
				}
			}
		}

		public List<TOCItem> TableOfContents { get; private set; }

		/// <summary>
		/// Matches the exact template code first, then falls back to the generic entry. A null id
		/// is treated as empty and finds nothing unless an item registered an empty topic id, which
		/// the loader never stores.
		/// </summary>
		public TOCItem GetTOCItem(string id, string templateCode)
		{
			id = ((id != null) ? id.ToLower() : string.Empty);
			templateCode = ((templateCode != null) ? templateCode.ToLower() : string.Empty);

			if (tocByTopic.ContainsKey(id))
			{
				if (tocByTopic[id].ContainsKey(templateCode))
				{
					return tocByTopic[id][templateCode];
				}
				else if (templateCode != string.Empty && tocByTopic[id].ContainsKey(string.Empty))
				{
					// drop back to the generic topic...
					return tocByTopic[id][string.Empty];
				}
			}
			return null;
		}

		public IEnumerable<string> GetTemplates()
		{
			// Every lower-cased template code in use, including the empty code for generic topics,
			// with duplicates removed.
			return topics.SelectMany(byTopic => byTopic.Value.Keys).Distinct().ToArray();
		}

		/// <summary>
		/// Compares the template code exactly against the stored lower-cased keys. Null or empty
		/// selects the generic topics.
		/// </summary>
		public IEnumerable<HelpTopic> GetTopics(string templateCode)
		{
			if (templateCode == null)
			{
				templateCode = string.Empty;
			}
			return topics.SelectMany(byTopic => byTopic.Value).Where(byTemplate => byTemplate.Key == templateCode).Select(byTemplate => byTemplate.Value).ToArray();
		}

		/// <summary>
		/// id must not be null. A null source is passed straight to the ObservableCollection
		/// constructor, which rejects it. Any existing topic for the same id and template code is
		/// replaced.
		/// </summary>
		public void RegisterTopic(string id, string templateCode, string title, string summary, string detail, IEnumerable<string> tags, IEnumerable<string> source)
		{
			id = id.ToLower();
			templateCode = (templateCode != null) ? templateCode.ToLower() : string.Empty;
			if (!topics.ContainsKey(id))
			{
				topics[id] = new Dictionary<string, HelpTopic>();
			}
			templateCode = templateCode ?? string.Empty;
			var ht = new HelpTopic()
			         	{
			         		ID = id,
			         		DataTemplateCode = templateCode,
			         		Title = title,
			         		Summary = summary,
			         		Detail = detail,
			         		Tags = (tags != null) ? tags.ToArray() : new string[] { },
			         		Source = new System.Collections.ObjectModel.ObservableCollection<string>(source),
			         		Translations = new Dictionary<string, HelpTopicTranslation>()
			         	};
			topics[id][templateCode] = ht;

			// Index under any tags...
			if (tags != null)
			{
				foreach (var tag in ht.Tags.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.ToLower()))
				{
					if (!this.topicsByTag.ContainsKey(tag))
					{
						this.topicsByTag.Add(tag, new List<HelpTopic>());
					}
					this.topicsByTag[tag].Add(ht);
				}
			}
		}

		/// <summary>
		/// The topic must already be registered under this id and template code, or the dictionary
		/// lookup throws. The language code is stored as given, without lower-casing.
		/// </summary>
		public void RegisterTranslation(string id, string templateCode, string languageCode, string title, string summary, string detail)
		{
			id = id.ToLower();
			templateCode = (templateCode != null) ? templateCode.ToLower() : string.Empty;
			templateCode = templateCode ?? string.Empty;
			var trans = new HelpTopicTranslation()
			            	{
			            		LanguageCode = languageCode,
			            		Title = title,
			            		Summary = summary,
			            		Detail = detail
			            	};
			topics[id][templateCode].Translations[languageCode] = trans;

			// Special case...
			// Given a 4 (or more) elemtn language code, we'll store a 2 element one for inheritance purposes...
			var langParts = languageCode.Split('-');
			// For example, "de-AT" is stored under both "de-AT" and "de". A later "de-CH" then
			// replaces the "de" entry.
			if (langParts.Length > 1)
			{
				topics[id][templateCode].Translations[langParts[0]] = trans;
			}
		}

		/// <summary>
		/// Returns a new sorted list or an empty array, never null. Topics are ordered by the
		/// string "template___id", which groups them by template code.
		/// </summary>
		public IEnumerable<HelpTopic> GetTopicByTag(string tag)
		{
			tag = (tag != null) ? tag.ToLower() : string.Empty;
			if (topicsByTag.ContainsKey(tag))
			{
				return topicsByTag[tag].OrderBy(t => string.Format("{0}___{1}", t.DataTemplateCode, t.ID)).ToList();
			}
			else
			{
				return new HelpTopic[] { };
			}
		}

		/// <summary>
		/// Returns the identifier of the topic that would actually be shown, generic or
		/// template-specific, or null. id must not be null.
		/// </summary>
		public HelpIdentifier? ResolveLink(string id, string templateCode)
		{
			// There's no help for the given ID...
			id = id.ToLower();
			templateCode = (templateCode != null) ? templateCode.ToLower() : string.Empty;
			if (!topics.ContainsKey(id))
			{
				return null;
			}

			// There's a topic for the given template, we can go there...
			templateCode = templateCode ?? string.Empty;
			if (topics[id].ContainsKey(templateCode))
			{
				return new HelpIdentifier(id, templateCode);
			}

			// There's a generic topic for the article ID we can drop back to...
			if (templateCode != string.Empty && topics[id].ContainsKey(string.Empty))
			{
				return new HelpIdentifier(id, string.Empty);
			}

			// There was help for the article, but not for the template...
			return null;
		}

		/// <summary>
		/// Resolves the topic as ResolveLink does, then picks content for the current culture. For
		/// "fr-CA" it tries a "fr-CA" translation, then "fr", then falls back to the untranslated
		/// topic. Translations may be null for topics read from XML without a Translations element,
		/// hence the null checks.
		/// </summary>
		public HelpContent GetTopic(string id, string templateCode)
		{
			// There's no help for the given ID...
			id = id.ToLower();
			templateCode = (templateCode != null) ? templateCode.ToLower() : string.Empty;
			if (!topics.ContainsKey(id))
			{
				return null;
			}

			// There's a topic for the given template, return it...
			HelpTopic generic = null;
			templateCode = templateCode ?? string.Empty;
			if (topics[id].ContainsKey(templateCode))
			{
				generic = topics[id][templateCode];
			}
			else if (templateCode != string.Empty && topics[id].ContainsKey(string.Empty))
			{
				// There's a generic topic for the dataform we should inherit from...
				generic = topics[id][string.Empty];
			}
			else
			{
				// There was help for the id, but not for the template...
				return null;
			}

			var lang = Thread.CurrentThread.CurrentCulture.Name;

			// Do the actual language code first...
			if (generic.Translations != null && generic.Translations.ContainsKey(lang))
			{
				return generic.Translations[lang];
			}

			// Strike a 4-element code back to a 2-element one...
			var langParts = lang.Split('-');
			if (langParts.Length > 1)
			{
				if (generic.Translations != null && generic.Translations.ContainsKey(langParts[0]))
				{
					return generic.Translations[langParts[0]];
				}
			}
			return generic;
		}
	}
}
