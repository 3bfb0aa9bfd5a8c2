/*
 * Finds what is new on a web page by comparing the body of the page now shown in a WebBrowser with
 * a saved tree from an earlier visit, then outlines the new parts with red borders drawn into the
 * page. FindChanges runs the whole chain: LoadVisitImage reads the saved tree into VisitTree,
 * MapPage walks the live DOM into WatchTree, DiscoverPage finds groups of look-alike siblings in
 * VisitTree, and CompareWatchVisit clears NewOrChanged on each watch node it judges as seen
 * before. CalcPageElemRects then measures the watch nodes, and RedBorderElemLevel appends border
 * divs to the body and records them in NewsMarkers so ClearMarkNews can remove them. Nodes in the
 * two trees are matched by path, a chain of lowercase tag names and per-tag sibling indexes kept
 * in OutPattern, and the same path is written onto DOM elements as attributes for the filter list.
 * SavePageImage writes WatchTree in the same binary layout the loaders read back.
 */
using FavCommonData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using mshtml;
using System.Drawing;

/*
Класс MelronoFeedAutoProcessor. 
Дерево страницы:
HtmlElementData-   (для каждого из дочерних тегов body)
	Для каждого - массив HtmlElementData, состоящих из дочерних тегов внутри родительского
		. . . 

Выполнение:

1. MapPage.
Проход по тегам и запись в древовидную структуру HtmlElementData.

2. DiscoverPage (VisitTree).
Поиск на первый взгляд повторяющихся групп элементов,
которые представлены одним или более тегами группы MappableTags.
Теги их подчиненных групп могут отличаться, но порядок и типы тегов
должны быть одинаковыми.
Создается список объектов типа RepeatableElement, состоящий из образцов повторяющихся групп элементов.

3. CompareWatchVisit. 
Поиск и пометка элементов с изменениями.

*/


namespace BelreRo
{
    /// <summary>
    /// Holds the state of one comparison: the two trees, the group templates found in VisitTree and
    /// the markers drawn. The public methods reuse this state across calls, so WatchTree must exist
    /// before MarkNews, ResetNewsMarks or the filter lookups are called.
    /// </summary>
    public class MelronoFeedAutoProcessor
	{

		/// <summary>
		/// Root of the saved tree read by LoadVisitImage. It stands for the body and has no
		/// ElementObj, and each node's Parent is set so the ancestor walk in
		/// DiscoverRepeatablesLevel works.
		/// </summary>
		private HtmlElementData VisitTree;
		/// <summary>
		/// Root of the tree for the page now shown, built by MapPage or read by LoadWatchImage,
		/// with the body as its ElementObj. Its NewOrChanged first carries the comparison result
		/// and, after marking, tells whether any marker was drawn.
		/// </summary>
		public HtmlElementData WatchTree;
		/// <summary>
		/// Templates of repeating groups. A template's position in this list is the value written
		/// into the Repeatable DOM attribute and later read back as an index by the filter-sibling
		/// lookups; the shown code only ever appends to it.
		/// </summary>
		private List<RepeatableElement> RepeatableElements = new List<RepeatableElement>();
		/// <summary>
		/// Four border divs for each outlined element, kept so they can be removed from the body
		/// again.
		/// </summary>
		public List<NewsMarker> NewsMarkers = new List<NewsMarker>();
		public FilteringList Filters = new FilteringList();
		/// <summary>
		/// Body scroll minus the body's client-area offset, set by CalcPageElemRects and added to
		/// every bounding rectangle.
		/// </summary>
		private Point BodyOffset = new Point(0, 0);
		/// <summary>
		/// Scroll position of the document element, also added so that rectangles are in page
		/// coordinates rather than viewport coordinates.
		/// </summary>
		private Point DocumentScrollPos = new Point(0, 0);
		/// <summary>
		/// Width and height pairs compared exactly with an element's offset size. A match adds one
		/// to the banner score in MapPageLevel, but the element is still mapped.
		/// </summary>
		private List<Size> KnownBannerSizes = new List<Size>();
        /// <summary>
        /// Fills KnownBannerSizes. The order does not matter, because MapPageLevel stops at the
        /// first equal size and counts each element at most once.
        /// </summary>
        public MelronoFeedAutoProcessor()
        {
			KnownBannerSizes.Add(new Size(468, 60));
			KnownBannerSizes.Add(new Size(728, 90));
            KnownBannerSizes.Add(new Size(336, 280));
			KnownBannerSizes.Add(new Size(300, 250));

            KnownBannerSizes.Add(new Size(250, 250));
			KnownBannerSizes.Add(new Size(160, 600));
			KnownBannerSizes.Add(new Size(120, 600));

            KnownBannerSizes.Add(new Size(120, 240));
            KnownBannerSizes.Add(new Size(240, 400));
			KnownBannerSizes.Add(new Size(234, 60));

			KnownBannerSizes.Add(new Size(180, 150));
            KnownBannerSizes.Add(new Size(125, 125));
			KnownBannerSizes.Add(new Size(120, 90));

			KnownBannerSizes.Add(new Size(120, 60));
            KnownBannerSizes.Add(new Size(88, 31));
            KnownBannerSizes.Add(new Size(120, 30));

            KnownBannerSizes.Add(new Size(230, 33));
            KnownBannerSizes.Add(new Size(728, 210));
			KnownBannerSizes.Add(new Size(720, 300));

            KnownBannerSizes.Add(new Size(500, 350));
            KnownBannerSizes.Add(new Size(550, 480));
            KnownBannerSizes.Add(new Size(300, 600));

            KnownBannerSizes.Add(new Size(160, 300));
            KnownBannerSizes.Add(new Size(160, 90));
		}
        /// <summary>
        /// One mapped element: its identity (tag and TagIndex under a parent path), the patterns
        /// used to judge likeness, the text and attributes used to judge change, and the flags and
        /// rectangle used for marking. Only the string fields and TagIndex are stored in the image
        /// file.
        /// </summary>
        public class HtmlElementData
        {
			/// <summary>
			/// Live DOM element. It stays null for nodes read from an image until RestoreMapPage
			/// links them.
			/// </summary>
			public HtmlElement ElementObj;
			public string TagName="";
			/// <summary>
			/// Zero-based count among the parent's children that have the same lowercase tag and
			/// passed the visibility, tag-list and hidden-input checks. For children div, p, div,
			/// the second div gets 1.
			/// </summary>
			public int TagIndex;
			/// <summary>
			/// Path from the body to the parent, as '_tag_index' pairs. For example, '_div_0_ul_1'
			/// is the path of a child of the second ul inside the first div; children of the body
			/// have ''.
			/// </summary>
			public string OutPattern = "";
			/// <summary>
			/// Lowercase tag names of all DOM descendants in depth-first order, joined with no
			/// separator, such as 'trtdatd'. Nothing is filtered out of this pattern.
			/// </summary>
			public string InPatternFull = "";
			/// <summary>
			/// Built by the same walk as InPatternFull but keeps only table, tr, td and div, so it
			/// reflects layout and ignores inline markup.
			/// </summary>
			public string InPatternLayout = "";
			/// <summary>
			/// Text between the first '&lt;' and the first '&gt;' of the outer HTML, which is the
			/// tag name with its attributes.
			/// </summary>
			public string OwnAttributes = "";
			/// <summary>
			/// Holds the href for a and the src for img, or '' when absent. CompareAddress uses it
			/// when OwnAttributes differ.
			/// </summary>
			public string Address = "";
			/// <summary>
			/// Text of the element that lies outside its child elements, with comments, scripts and
			/// stray tags stripped and the ends trimmed.
			/// </summary>
			public string OwnText = "";
	        /// <summary>
	        /// Raw inner HTML, compared as a whole by InnocentCompare.
	        /// </summary>
	        public string innerHtml = "";
            /// <summary>
            /// Set only when a node is added under a parent during mapping or is loaded from an
            /// image.
            /// </summary>
            public HtmlElementData Parent;
			public List<HtmlElementData> Children = new List<HtmlElementData>();
            /// <summary>
            /// Starts true, so a node counts as new until some comparison step clears it.
            /// </summary>
            public bool NewOrChanged = true;
            /// <summary>
            /// Set on the samples and members of a repeating group. RedBorderElemLevel outlines a
            /// changed repeatable element at once, without any area check.
            /// </summary>
            public bool Repeatable;
            /// <summary>
            /// Set by StandAloneCompare when the node's own text differs, or when an img's
            /// attributes differ. The whole area of such a node counts as changed.
            /// </summary>
            public bool NewOfChangedItself;
            /// <summary>
            /// Set by CalElemRects when content overflows the box. A changed node with this flag is
            /// outlined whole.
            /// </summary>
            public bool HasSrollContent;
            /// <summary>
            /// Box in page coordinates from CalElemRects, possibly widened to fit overflowing
            /// children.
            /// </summary>
            public Rectangle ElemRect = new Rectangle();
        }
		/// <summary>
		/// Template of a repeating group, copied from the first member found in VisitTree.
		/// OutPattern is the path to the group's parent, and ChildrenPatterns holds each direct
		/// child's InPatternFull, in order, for GetElemMatchProbability.
		/// </summary>
		public class RepeatableElement
		{
			public string TagName;
			public string OutPattern;
			public string InPatternFull;
			public string InPatternLayout;
			public List<string> ChildrenPatterns = new List<string>();
		}
        /// <summary>
        /// Only DOM children whose upper-case tag is listed here are mapped. Any other element,
        /// such as SCRIPT or IFRAME, is dropped together with its whole subtree.
        /// </summary>
        private string[] MappableTags =
		{"A", "ABBR", "ACRONYM", "ADDRESS", "AREA", "B", "BDO", "BIG", "BLOCKQUOTE",
		"BUTTON", "CAPTION", "CENTER", "CODE", "COL", "COLGROUP", "DD", "DEL", "DFN",
		"DIR", "DIV", "DL", "DT", "FIELDSET", "FONT", "FORM", "HN", "IMG", "INPUT",
		"INS", "KBD", "LABEL", "LEGEND", "LI", "LISTING", "MAP", "MARQUEE", "MENU",
		"OL", "OPTGROUP", "OPTION", "P", "PLAINTEXT", "PRE", "Q", "RT", "RUBY", "SAMP", "SELECT",
		"SMALL", "SPAN", "SUB", "SUP", "TABLE", "TBODY", "TD", "TEXTAREA", "TFONT", "TH", "THEAD",
		"TR", "TT", "UL", "XMP" };
		/// <summary>
		/// For these tags, any scroll size beyond the box sets HasSrollContent. Other tags need
		/// overflow set to scroll or auto and more than 40 px of overflow.
		/// </summary>
		private string[] NoOverflowTags = { "AREA", "BUTTON", "CAPTION", "CODE", "IMG", "MAP", "MARQUEE", "OPTGROUP", "OPTION", "SELECT",
									"TABLE", "TBODY", "TD", "TFONT", "TH", "THEAD", "TR" };
		/// <summary>
		/// Only children with these tags can start or join a repeating group.
		/// </summary>
		private string[] GroupableTags = { "TABLE", "TR", "LI", "DIV", "DT", "A", "P" };

        /// <summary>
        /// Runs the whole chain on a freshly loaded page. It returns true only if a marker was
        /// drawn: after a positive comparison the root flag is reset, and RedBorderElemLevel sets
        /// it again when it appends a border. Any exception, for example from a missing image file,
        /// makes it return false.
        /// </summary>
        public bool FindChanges(WebBrowser WatchBrowser, string VisitImageFile, string FilteringListFilename, InternetShortcutData FavSpecData, string NodePath)
        {
	        try
	        {
	            LoadVisitImage(VisitImageFile);
	            MapPage(WatchBrowser, FavSpecData, NodePath);
	            DiscoverPage();
	            CompareWatchVisit(FilteringListFilename);

	            // The root flag here is the result of StandAloneCompare on the whole tree. False
	            // means nothing counts as new, so no rectangles are measured.
	            if (WatchTree.NewOrChanged)
		            {
                    CalcPageElemRects();
		            // Cleared so that the value returned below tells only whether
		            // RedBorderElemLevel outlined something.
		            WatchTree.NewOrChanged = false;
		            // The body itself is never outlined; only its descendants are checked.
		            foreach (HtmlElementData WatchElem in WatchTree.Children)
					    RedBorderElemLevel(WatchElem);
		            }
	            else  return false;
				}
	        catch (Exception E)
	        {
				return false;
	        }
	        
            return WatchTree.NewOrChanged;
        }
		/// <summary>
		/// Repeats discovery, comparison and marking on trees that already exist. It needs
		/// VisitTree and a WatchTree whose nodes have ElementObj set, because the comparison reads
		/// live styles and sizes. Unlike FindChanges, it lets exceptions propagate.
		/// </summary>
		public bool MarkNews(string FilteringListFilename, string NodePath)
		{
			DiscoverPage();
			CompareWatchVisit(FilteringListFilename);

			if (WatchTree.NewOrChanged)
			{
				CalcPageElemRects();
				WatchTree.NewOrChanged = false;
                foreach (HtmlElementData WatchElem in WatchTree.Children)
					RedBorderElemLevel(WatchElem);
			}
			else
				return false;

			return WatchTree.NewOrChanged;
		}
        /// <summary>
        /// Redraws the markers from the current NewOrChanged flags without comparing again.
        /// </summary>
        public void ResetNewsMarks()
        {
            ClearMarkNews();
            // Rectangles are measured again because layout or scroll may have moved since the last
            // drawing.
            CalcPageElemRects(); 
            foreach (HtmlElementData WatchElem in WatchTree.Children)
                RedBorderElemLevel(WatchElem);
        }
		/// <summary>
		/// Removes every recorded border div from the body, which is the parent RedBorderElemLevel
		/// appended them to, and then forgets them.
		/// </summary>
		public void ClearMarkNews()
		{
			IHTMLDOMNode WatchBody = WatchTree.ElementObj.DomElement as IHTMLDOMNode;
			foreach (NewsMarker NM in NewsMarkers)
			{
				IHTMLDOMNode DomMarker = NM.LeftBorder.DomElement as IHTMLDOMNode;
				WatchBody.removeChild(DomMarker);
				DomMarker = NM.RightBorder.DomElement as IHTMLDOMNode;
                WatchBody.removeChild(DomMarker);
				DomMarker = NM.TopBorder.DomElement as IHTMLDOMNode;
                WatchBody.removeChild(DomMarker);
				DomMarker = NM.BottomBorder.DomElement as IHTMLDOMNode;
                WatchBody.removeChild(DomMarker);
			}
			NewsMarkers.Clear();
		}
        public void SavePageImage(WebBrowser WatchBrowser, string Filename)
        {
            // FileMode.Create overwrites any existing file, and the tree is written depth first.
            using (BinaryWriter bw = new BinaryWriter(File.Open(Filename, FileMode.Create), Encoding.UTF8))
                WriteImageLevel(WatchTree, bw);
        }
        /// <summary>
        /// The field order must match LoadVisitImageLevel and LoadWatchImageLevel exactly.
        /// BinaryWriter writes each string with a length prefix, and the child count comes before
        /// the children so the reader knows how many to read. Flags, rectangles and the DOM element
        /// are not stored.
        /// </summary>
        private void WriteImageLevel(HtmlElementData ElemData, BinaryWriter bw)
        {
            bw.Write(ElemData.TagName);
            bw.Write(ElemData.TagIndex);
            bw.Write(ElemData.OutPattern);
            bw.Write(ElemData.InPatternFull);
            bw.Write(ElemData.InPatternLayout);
            bw.Write(ElemData.OwnAttributes);
            bw.Write(ElemData.Address);
            bw.Write(ElemData.OwnText);
            bw.Write(ElemData.innerHtml);
            bw.Write(ElemData.Children.Count);
            foreach (HtmlElementData Child in ElemData.Children)
                WriteImageLevel(Child, bw);
        }
        /// <summary>
        /// Replaces VisitTree with the tree in the file; FileMode.Open throws if the file is
        /// absent.
        /// </summary>
        public void LoadVisitImage(string Filename)
        {
            using (BinaryReader br = new BinaryReader(File.Open(Filename, FileMode.Open), Encoding.UTF8))
				LoadVisitImageLevel(null, br);
		}
        /// <summary>
        /// Reads one node and then its children recursively, in the order WriteImageLevel wrote
        /// them. A null parent makes the node the new root.
        /// </summary>
        private void LoadVisitImageLevel(HtmlElementData ParentElemData, BinaryReader br)
        {
            HtmlElementData ImageElemData = new HtmlElementData();
            if (ParentElemData == null)
                VisitTree = ImageElemData;
            else 
                ParentElemData.Children.Add(ImageElemData);
            ImageElemData.Parent = ParentElemData;
            ImageElemData.TagName = br.ReadString();
            ImageElemData.TagIndex = br.ReadInt32();
            ImageElemData.OutPattern = br.ReadString();
            ImageElemData.InPatternFull = br.ReadString();
            ImageElemData.InPatternLayout = br.ReadString();
            ImageElemData.OwnAttributes = br.ReadString();
            ImageElemData.Address = br.ReadString();
            ImageElemData.OwnText = br.ReadString();
            ImageElemData.innerHtml = br.ReadString();
            int NumChildren = br.ReadInt32();
		    for (int i = 0; i < NumChildren; i++)
		    {
			    LoadVisitImageLevel(ImageElemData, br);
            }

        }
        /// <summary>
        /// Reads a saved image into WatchTree. Its nodes have no ElementObj until RestoreMapPage
        /// reconnects them to the live page.
        /// </summary>
        public void LoadWatchImage(string Filename)
        {
            BinaryReader br = new BinaryReader (File.Open(Filename, FileMode.Open), Encoding.UTF8);
			LoadWatchImageLevel(null, br);
            br.Close();
		}
        /// <summary>
        /// Creates the root in WatchTree when the parent is null; otherwise appends the node to the
        /// given parent.
        /// </summary>
        private void LoadWatchImageLevel(HtmlElementData ParentElemData, BinaryReader br)
        {
            HtmlElementData ImageElemData = new HtmlElementData();
            if (ParentElemData == null)
                WatchTree = ImageElemData;
            else
                ParentElemData.Children.Add(ImageElemData);
            ImageElemData.Parent = ParentElemData;
            ImageElemData.TagName = br.ReadString();
            ImageElemData.TagIndex = br.ReadInt32();
            ImageElemData.OutPattern = br.ReadString();
            ImageElemData.InPatternFull = br.ReadString();
            ImageElemData.InPatternLayout = br.ReadString();
            ImageElemData.OwnAttributes = br.ReadString();
            ImageElemData.Address = br.ReadString();
            ImageElemData.OwnText = br.ReadString();
            ImageElemData.innerHtml = br.ReadString();
            int NumChildren = br.ReadInt32();
		    for (int i = 0; i < NumChildren; i++)
		    {
			    LoadVisitImageLevel(ImageElemData, br);
            }

        }

        /// <summary>
        /// Builds WatchTree from the body's DOM and writes TagIndex and OutPattern onto the DOM
        /// elements. It also keeps a running average of mapping time in FavSpecData and saves it
        /// under NodePath. Example: an average of 9000 over 2 loads plus a run of 6000 gives
        /// (9000*2+6000)/3 = 8000, with 3 loads.
        /// </summary>
        public void MapPage(WebBrowser WatchBrowser, InternetShortcutData FavSpecData, string NodePath)
        {
            DateTime t0 = DateTime.Now;

            WatchTree = new HtmlElementData();
            
            WatchTree.ElementObj = WatchBrowser.Document.Body;

			// The decision uses the average from earlier loads. Above 8000 ms, MapPageLevel reuses
			// saved subtrees whose markup is unchanged instead of mapping them again.
			bool UseInnocentCompare = (FavSpecData.MappingTime > 8000); 

            MapPageLevel(WatchTree, "", UseInnocentCompare);
            SetAttributesForFiltering(WatchTree);
            TimeSpan TS = DateTime.Now - t0;
            // Zero means there is no earlier measurement, so this run starts the average.
            if (FavSpecData.MappingTime == 0)
            {
                FavSpecData.MappingTime = Convert.ToInt32(TS.TotalMilliseconds);
                FavSpecData.NumLoads = 1;
            }
            else
            {
                int Time = Convert.ToInt32(TS.TotalMilliseconds);
                // Integer division, so the stored average is rounded down.
                FavSpecData.MappingTime = (FavSpecData.MappingTime * FavSpecData.NumLoads + Time) / (FavSpecData.NumLoads + 1);
                FavSpecData.NumLoads++;
            }
            FavSpecData.Save(NodePath);
       }

        /// <summary>
        /// Maps the DOM children of ElemData.ElementObj into ElemData.Children, recursing into each
        /// kept child. It returns the share of DOM children that looked like banners: banner hits
        /// divided by all DOM children, skipped ones included. A parent keeps a mapped child only
        /// when the share returned for that child's own children is at most 0.5. For example, 3
        /// banner-sized elements among 4 children gives 0.75, and the element holding them is
        /// dropped together with its subtree.
        /// </summary>
        private double MapPageLevel(HtmlElementData ElemData, string ParentPattern, bool UseInnocentCompare)
        {
            if (VisitTree != null)
            {
				// The saved tree may have a node at the same path with an identical opening tag
				// and inner HTML. In that case its children are attached here instead of mapping
				// the DOM, and 0 is returned. They are the same objects, so clearing flags on the
				// saved node's subtree clears them in WatchTree too, and these nodes keep no
				// ElementObj.
				if (UseInnocentCompare)
				{
					HtmlElementData MirrorElem = GetStandAloneMirror(ElemData);
					if (MirrorElem != null && InnocentCompare(ElemData, MirrorElem)) 
	                {
		                foreach (HtmlElementData Elem in MirrorElem.Children)
			                ElemData.Children.Add(Elem);
		                ElemData.NewOrChanged = false;
		                SetUnchangedLevel(MirrorElem);
		                return 0;
	                }
				}
            }
            // Per-level counter of lowercase tag names that yields TagIndex. It advances before
            // the banner check, so a skipped banner still uses up an index, and later siblings get
            // the same index RestoreMapPageLevel gives them.
            Hashtable htTags = new Hashtable();
            double BannerProb = 0;
            foreach (HtmlElement HElem in ElemData.ElementObj.Children)
            {
	            try
	            {
		            string OuterHtml="";
	                string TagName = HElem.TagName;
		            IHTMLElement2 IElem = HElem.DomElement as IHTMLElement2;
		            // currentStyle reflects stylesheet rules, not only inline style, so elements
		            // hidden by CSS are skipped too.
		            IHTMLCurrentStyle Style = IElem.currentStyle;
		            // Проверка на видимость
		            if (Style.visibility == "hidden" || Style.display == "none")
			                continue;
		            // Проверка на монтируемость
		            if (!MappableTags.Contains(TagName.ToUpper())) 
			            continue;
	                // Hidden form inputs are skipped even though INPUT is in the mappable list.
	                if (TagName.ToUpper() == "INPUT")
		            {
		      		    string Type = HElem.GetAttribute("type");
		      		    if (Type != null)
                        {
				            if (Type.ToLower() == "hidden")
					            continue;
			            }
		            }
	                HtmlElementData ElemMapData = new HtmlElementData();
		            ElemMapData.ElementObj = HElem;
					
                    TagName = TagName.ToLower();
		            ElemMapData.TagName = TagName;
		            int TagIndex = 0;
		            if (htTags.ContainsKey(TagName)) 
				            {
                            TagIndex = (int)htTags[TagName];
                            TagIndex++;
				            htTags[TagName] = TagIndex;
				            }
		            else 
				            htTags.Add(TagName,TagIndex);
		            ElemMapData.TagIndex = TagIndex;
		            ElemMapData.OutPattern = ParentPattern;						
		            StringBuilder sbFull = new StringBuilder();
		            StringBuilder sbLayout = new StringBuilder();
		            // The patterns cover every DOM descendant, unlike mapping, which filters.
		            foreach (HtmlElement Elem in HElem.Children)
		            {
			            GetInPatternsLevel(Elem, sbFull, sbLayout);
					}
		            ElemMapData.InPatternFull = sbFull.ToString(); 
		            ElemMapData.InPatternLayout = sbLayout.ToString(); 
                    // Запись внешнего тэга без содержимого
                    OuterHtml = HElem.OuterHtml;
                   // Example: for <a href=x>t</a> this stores a href=x.
                   int Begin = OuterHtml.IndexOf('<');
                   int End = OuterHtml.IndexOf('>');
                   ElemMapData.OwnAttributes = OuterHtml.Substring(Begin + 1, End - Begin - 1);

					// An opening tag that mentions banner, in any letter case, counts as a banner
					// hit. The element is then left out entirely, without text or recursion.
					if (ElemMapData.OwnAttributes.ToLower().Contains("banner"))
					{
						BannerProb += 1;
						continue;
					}
				    // A known banner size only raises the score; the element is still mapped
				    // below.
				    int Width = ElemMapData.ElementObj.OffsetRectangle.Width;
				    int Height = ElemMapData.ElementObj.OffsetRectangle.Height;
				    foreach (Size BannerSize in KnownBannerSizes)
					{
						if (Width == BannerSize.Width && Height == BannerSize.Height)
						{							
						  	BannerProb += 1;
							break;
						}
					}
					// Запись атрибутов тэга
                    if (ElemMapData.TagName.ToUpper() == "A" || ElemMapData.TagName.ToUpper() == "IFRAME")
     			        {
                        ElemMapData.Address = ElemMapData.ElementObj.GetAttribute("href");
                        if (ElemMapData.Address == null)
                            ElemMapData.Address = "";
                        }
                    if (ElemMapData.TagName.ToUpper() == "IMG")
     			        {
                        ElemMapData.Address = ElemMapData.ElementObj.GetAttribute("src");
                        if (ElemMapData.Address == null)
                            ElemMapData.Address = "";
					    }
		            // Собственный текст и вложенный текст всех дочерних тэгов
		            if (HElem.InnerHtml != null) 
			            {						
			            // OwnText starts from the inner HTML without line breaks. Each child's
			            // outer HTML, also without line breaks, is then cut out at its first
			            // occurrence; for example, Hi <b>x</b>! with child <b>x</b> leaves Hi !.
			            // If a child's markup is longer than what remains, OwnText becomes empty
			            // and the loop stops.
			            ElemMapData.OwnText = HElem.InnerHtml.Replace("\r", "").Replace("\n", "");
                        foreach (HtmlElement ChildElem in HElem.Children)
                            if (ChildElem.OuterHtml != null)
					            {
                                string ChildText = ChildElem.OuterHtml.Replace("\r", "").Replace("\n", "");
	                            if (ChildText.Length > ElemMapData.OwnText.Length)
					            {
                                    ElemMapData.OwnText = "";
                                    break;
								}
                                int ChildBegin = ElemMapData.OwnText.IndexOf(ChildText);
	                            if (ChildBegin != -1)
		                            ElemMapData.OwnText = ElemMapData.OwnText.Remove(ChildBegin, ChildText.Length);
                                }
			            }
		            else ElemMapData.OwnText = "";
		            // Markup still left, such as comments, scripts or tags the child list did not
		            // cover, is stripped by GetOwnText.
		            if (ElemMapData.OwnText.Length > 0)
					{
			            ElemMapData.OwnText = GetOwnText(ElemMapData.OwnText);
					}
                    if (HElem.InnerHtml != null)
                    {
                        // Kept raw, with its line breaks, for InnocentCompare on a later run.
                        ElemMapData.innerHtml = HElem.InnerHtml;
                    }

		            // Обработка дочерних тэгов
		            if (ElemMapData.ElementObj.Children.Count != 0)
			           {
                      // Children get the path extended by this element; for example, '_div_0' plus
                      // td index 2 gives '_div_0_td_2'. The element's own subtree is filled before
                      // the banner share decides whether to keep it.
                      double ChildBannerProb = MapPageLevel(ElemMapData, ParentPattern + "_" + ElemMapData.TagName + "_" + TagIndex.ToString(), UseInnocentCompare);
                      if (ChildBannerProb <= 0.5)
						if (ElemMapData.TagName.ToUpper() == "IMG" || ElemMapData.OwnText != null)
	                       {
	                       ElemMapData.Parent = ElemData;
		                   ElemData.Children.Add(ElemMapData);
                           }
			           }
		           else 
                       {
                       // A leaf element is kept without a share check of its own; its banner hit
                       // was already counted in this level's score.
                       if (ElemMapData.TagName.ToUpper() == "IMG" ||  ElemMapData.OwnText != null)
	                      {
	                      ElemMapData.Parent = ElemData;
		                  ElemData.Children.Add(ElemMapData);
                           }
                       }
	            
	            }
	            catch (Exception E)
	            {
		            // A failure on one DOM child skips only that child; the tag counter may
		            // already have advanced for it.
		            string S = E.Message;
	            }
		    }
            // Divides by all DOM children, including hidden and unmappable ones. With no children
            // the loop never runs and the score stays 0.
            if (ElemData.ElementObj.Children.Count > 0)
				BannerProb /= ElemData.ElementObj.Children.Count;
            return BannerProb;
        }
        /// <summary>
        /// Appends this element's lowercase tag to the full pattern, and to the layout pattern only
        /// for table, tr, td and div, then recurses depth first. For a table with one tr holding
        /// two td, the full pattern gains tabletrtdtd.
        /// </summary>
        private void GetInPatternsLevel(HtmlElement Elem, StringBuilder sbFull, StringBuilder sbLayout)
		{
            string TagName = Elem.TagName.ToLower();
            sbFull.Append(TagName);
            if (TagName == "table" || TagName == "tr" || TagName == "td" || TagName == "div")
	            sbLayout.Append(TagName);
            foreach (HtmlElement Child in Elem.Children)
                GetInPatternsLevel(Child, sbFull, sbLayout);
        }

        /// <summary>
        /// Strips the markup left in OwnText in three passes: every HTML comment, every script
        /// block found without regard to letter case, and then the remaining tags, through
        /// RemoveTagGroup. Finally it trims the ends. Text enclosed by a tag pair goes with the
        /// pair, so only text outside all tags survives; for example, a &lt;i&gt;b&lt;/i&gt; c
        /// becomes 'a  c'.
        /// </summary>
        private string GetOwnText(string OwnText)
        {
	        while (true)
            {
                int CommentBegin = OwnText.IndexOf("<!--");
                if (CommentBegin == -1)
                    break;
                else
                {
                    int CommentEnd = OwnText.IndexOf("-->", CommentBegin);
                    OwnText = OwnText.Remove(CommentBegin, CommentEnd - CommentBegin + "-->".Length);
                }
            }
	        while (true)
					{
                // Lowercasing is repeated on each pass so the search also finds <SCRIPT. The index
                // found is then used on the original text.
                int ScriptBegin = OwnText.ToLower().IndexOf("<script");
                if (ScriptBegin == -1)
                    break;
                else
                    {
                    int ScriptEnd = OwnText.ToLower().IndexOf("</script>", ScriptBegin);
                    OwnText = OwnText.Remove(ScriptBegin, ScriptEnd - ScriptBegin + "</script>".Length);
                    }
					}
	        List<OpenTagData> OpenTags = new List<OpenTagData>();
	        while (true)
	        {
		        // Each pass takes the first remaining '<' as the outermost open tag and lets
		        // RemoveTagGroup consume it along with the rest of its group.
		        int NextTagBegin = OwnText.IndexOf('<');
		        if (NextTagBegin == -1)
			        break;
		        int NextTagEnd = OwnText.IndexOf('>', NextTagBegin + 1);
		        OpenTagData TagH = new OpenTagData();
		        TagH.Tag = OwnText.Substring(NextTagBegin, NextTagEnd - NextTagBegin + 1);
		        // The name runs to the first space or '/', or else to '>': <span class=x> gives
		        // span, and <br/> gives br.
		        TagH.TagName = TagH.Tag.TrimStart(new[] { '<' });
		        int EndOfName = TagH.TagName.IndexOfAny(new[] { ' ', '/' });
		        if (EndOfName != -1)
			        TagH.TagName = TagH.TagName.Remove(EndOfName);
                else
			        TagH.TagName = TagH.TagName.TrimEnd(new[] { '>' });
		        TagH.TagBegin = NextTagBegin;
		
		        // Index 0 of OpenTags always holds the innermost open tag.
		        OpenTags.Insert(0,TagH);
		        RemoveTagGroup(ref OwnText, ref OpenTags);
		        if (OwnText.Length == 0)
			        break;
	        }
			// Лишние пробелы в начале и конце
			OwnText = OwnText.Trim();
	        return OwnText;
        }
		/// <summary>
		/// Consumes tags from OwnText while OpenTags is not empty, treating index 0 as innermost. A
		/// self-closing tag, or one with no later '&lt;', is removed on its own. Otherwise the next
		/// tag decides. A closing tag that matches an open name removes everything from that open
		/// tag through the closing '&gt;', and pops it along with every inner entry. An unmatched
		/// closing tag is removed on its own. An opening tag is pushed and becomes innermost.
		/// </summary>
		private void RemoveTagGroup(ref string OwnText, ref List<OpenTagData> OpenTags)
		{
			while (OpenTags.Count > 0)
			{	//Если тэг одиночный - закрытие фиктивное
				string Tag = OpenTags[0].Tag;
				// A tag ending in '/>' has no closing partner, so only its own text is removed.
				if (Tag[Tag.Length - 2] == '/')
				{
					OwnText = OwnText.Remove(OpenTags[0].TagBegin, OpenTags[0].Tag.Length);
					OpenTags.RemoveAt(0);
				}
				else
				{
					// Looks for the next tag after this one; the text between them stays part of
					// the group.
					int End = OwnText.IndexOf('<', OpenTags[0].TagBegin + Tag.Length);
					if (End == -1)
					{
						OwnText = OwnText.Remove(OpenTags[0].TagBegin, OpenTags[0].Tag.Length);
						OpenTags.RemoveAt(0);
					}
					else
					{
						int GroupEnd = OwnText.IndexOf('>', End + 1);
						string GroupTag = OwnText.Substring(End, GroupEnd - End + 1);
						// A closing tag is matched by exact name against the open tags, from
						// innermost outward.
						if (GroupTag[1] == '/')													// Закрывающийся дочерний тэг
						{
							// Trims the angle brackets and the slash, so </i> gives i.
							string GroupTagName = GroupTag.Trim(new[] { '<', '>', '/' });
							bool GroupIsFound = false;
							for (int i = 0; i < OpenTags.Count; i++)
							{
								if (GroupTagName == OpenTags[i].TagName)
								{
									// Removes everything from the matched open tag's start through
									// the closing '>' in one cut, so the nested tags and text
									// inside go with it.
									OwnText = OwnText.Remove(OpenTags[i].TagBegin, GroupEnd - OpenTags[i].TagBegin + 1);
									// Pops i+1 entries: the matched tag and every tag opened
									// inside it.
									for (int j = 0; j <= i; j++)
										OpenTags.RemoveAt(0);
									GroupIsFound = true;
									break;
								}
							}
							// The tag closing is eroneous + no open tag to pair
							if (!GroupIsFound)
								OwnText = OwnText.Remove(End, GroupEnd - End + 1);
						}
						else																	// Открывающийся дочерний тэг
						{
							OpenTagData Group = new OpenTagData();
							Group.Tag = GroupTag;
							Group.TagName = Group.Tag.TrimStart(new[] { '<' });
							int EndOfName = Group.TagName.IndexOfAny(new[] { ' ', '/' });
							if (EndOfName != -1)
								Group.TagName = Group.TagName.Remove(EndOfName);
							else
								Group.TagName = Group.TagName.TrimEnd(new[] { '>' });
							// The new tag becomes innermost, and the next pass searches for the
							// tag that follows it.
							Group.TagBegin = End;
							OpenTags.Insert(0, Group);
						}
					}
				}
			}
		}
	    /// <summary>
	    /// Copies TagIndex and OutPattern onto each live element as attributes, so an element found
	    /// in the DOM can be tied back to a node or a filter item. Nodes without an ElementObj,
	    /// such as subtrees reused from the saved tree, are skipped together with their children.
	    /// The body gets TagIndex 0 and an empty path.
	    /// </summary>
	    private void SetAttributesForFiltering(HtmlElementData ElemData)
        {
            if (ElemData.ElementObj == null)
                return;
            ElemData.ElementObj.SetAttribute("TagIndex", ElemData.TagIndex.ToString());
            ElemData.ElementObj.SetAttribute("OutPattern", ElemData.OutPattern);
	        foreach (HtmlElementData ChildElem in ElemData.Children)
                SetAttributesForFiltering(ChildElem);
        }
        /// <summary>
        /// Compares the opening tag and the raw inner HTML by exact string equality, so any
        /// difference in whitespace or attributes counts as a change.
        /// </summary>
        private bool InnocentCompare(HtmlElementData WatchElem, HtmlElementData VisitElem)
        {
            if (WatchElem.OwnAttributes == VisitElem.OwnAttributes)
            {
                    if (WatchElem.innerHtml == VisitElem.innerHtml)
                        {
                        return true;
                        }
            }
            return false;
        }

        /// <summary>
        /// Reconnects a WatchTree read by LoadWatchImage to the live body and then writes the
        /// filtering attributes again.
        /// </summary>
        public void RestoreMapPage(WebBrowser WatchBrowser)
        {
            DateTime t0 = DateTime.Now;
            WatchTree.ElementObj = WatchBrowser.Document.Body;
            RestoreMapPageLevel(WatchTree, "");
            SetAttributesForFiltering(WatchTree);
            TimeSpan TS = DateTime.Now - t0;
        }

        /// <summary>
        /// Walks the DOM with the same visibility, tag and hidden-input checks as MapPageLevel, so
        /// TagIndex values line up. Each DOM child is linked to the saved child with the same
        /// lowercase tag and index. DOM children with no saved counterpart, such as banners dropped
        /// during mapping, are skipped along with their subtrees, and saved nodes with no DOM
        /// counterpart keep a null ElementObj.
        /// </summary>
        private void RestoreMapPageLevel(HtmlElementData ElemData, string ParentPattern)
        {
            Hashtable htTags = new Hashtable();
            foreach (HtmlElement HElem in ElemData.ElementObj.Children)
            {
	            try
	            {
		            string TagName = HElem.TagName;
		            IHTMLElement2 IElem = HElem.DomElement as IHTMLElement2;
		            IHTMLCurrentStyle Style = IElem.currentStyle;
		            // Проверка на видимость
		            if (Style.visibility == "hidden" || Style.display == "none")
			            continue;
						// Проверка на монтируемость
		            if (!MappableTags.Contains(TagName.ToUpper())) 
			            continue;
		            if (TagName.ToUpper() == "INPUT")
		            {
			            string Type = HElem.GetAttribute("type");
			            if (Type != null)
			            {
				            if (Type.ToLower() == "hidden")
					            continue;
			            }
		            }
		            TagName = TagName.ToLower();
		            int TagIndex = 0;
		            if (htTags.ContainsKey(TagName))
		            {
			            TagIndex = (int)htTags[TagName];
			            TagIndex++;
			            htTags[TagName] = TagIndex;
		            }
		            else
			            htTags.Add(TagName, TagIndex);
		            HtmlElementData ElemMapData = null;
		            foreach (HtmlElementData Elem in ElemData.Children)
		            {
			            if (Elem.TagName == TagName && Elem.TagIndex == TagIndex)
			            {
				            ElemMapData = Elem;
				            break;
			            }
		            }
		            // Если не нашелся такой тэг
		            if (ElemMapData == null) continue;
		            ElemMapData.ElementObj = HElem;
		            // Обработка дочерних тэгов
		            if (ElemMapData.ElementObj.Children.Count != 0)
			            RestoreMapPageLevel(ElemMapData, ParentPattern + "_" + ElemMapData.TagName + "_" + TagIndex.ToString());
	            }
	            catch (Exception E)
	            {
		            string S = E.Message;
	            }
            }
        }
        /// <summary>
        /// Templates come from the saved tree only. The matching groups in WatchTree are located
        /// later, by path, in GetRepeatableGroup.
        /// </summary>
        private void DiscoverPage()
        {
			DiscoverRepeatablesLevel(VisitTree);
 		}
		/// <summary>
		/// For each groupable child not yet in a group, gathers the later siblings with the same
		/// tag. A sibling joins with weight 1 if its InPatternLayout equals the child's, or with
		/// weight equal to its child-pattern match if that match exceeds 0.5. A template is
		/// recorded when at least two siblings were gathered and their mean weight exceeds 0.5, and
		/// the sample and those siblings are flagged Repeatable. Recursion into the children comes
		/// after the whole level, so a node's ancestors are already flagged when it is examined.
		/// </summary>
		private void DiscoverRepeatablesLevel(HtmlElementData ElemData)
		{
			for (int ChildIndex = 0; ChildIndex < ElemData.Children.Count; ChildIndex++)
            {
                if (GroupableTags.Contains(ElemData.Children[ChildIndex].TagName.ToUpper()))
                {
					// Тэги A и P внутри повторяющегося элемента пропускаются
 					if (ElemData.Children[ChildIndex].TagName.ToUpper() == "A" || ElemData.Children[ChildIndex].TagName.ToUpper() == "P")
					{
						// a and p cannot start a group when the parent or any ancestor is already
						// Repeatable, so links and paragraphs inside a repeated item do not form
						// groups of their own.
						bool HasRepeatable = false;
						for (HtmlElementData E = ElemData; E != null; E = E.Parent)
						{
							if (E.Repeatable)
							{
								HasRepeatable = true;
								break;
							}
						}
						if (HasRepeatable)
							continue;
					}
					// Если данный тэг еще не принадлежит никакому RepeatableElement
					if (!ElemData.Children[ChildIndex].Repeatable)
					{
						// Example: a ul with four li of the same layout yields three siblings of
						// weight 1, with mean 1, so one template is recorded. The other three li
						// are then skipped because they are Repeatable.
						List<HtmlElementData> Siblings = new List<HtmlElementData>();					
						double SiblingProb = 0;
						// Находим схожие элементы
						for (int SibIndex = ChildIndex + 1; SibIndex < ElemData.Children.Count; SibIndex++)
						{
							if (ElemData.Children[SibIndex].Repeatable == true)
								continue;
							if (ElemData.Children[SibIndex].TagName.ToLower() != ElemData.Children[ChildIndex].TagName.ToLower())
								continue;
							// Проверка схожести для прямых потомков
							if (ElemData.Children[SibIndex].InPatternLayout == ElemData.Children[ChildIndex].InPatternLayout)
							{
								Siblings.Add(ElemData.Children[SibIndex]);
								SiblingProb += 1.0;
							}
							else
							{
								// Если тэг не прямой, его на схожесть нужно проверять
								double Prob = GetMatchProbability(ElemData.Children[ChildIndex], ElemData.Children[SibIndex]);
								if (Prob > .5)
								{
									Siblings.Add(ElemData.Children[SibIndex]);
									SiblingProb += Prob;
								}
							}
						}
						// With no siblings this is 0/0, which is NaN in double arithmetic, and the
						// count test below fails anyway. Example: weights 1.0 and 0.6 give a mean
						// of 0.8, so a group of three forms.
						SiblingProb /= Siblings.Count;
						if (Siblings.Count >= 2 & SiblingProb > 0.5)
						{
							RepeatableElement RepElem = new RepeatableElement();
							RepElem.TagName = ElemData.Children[ChildIndex].TagName.ToLower();							
							RepElem.OutPattern = ElemData.Children[ChildIndex].OutPattern;
							RepElem.InPatternFull = ElemData.Children[ChildIndex].InPatternFull;
							RepElem.InPatternLayout = ElemData.Children[ChildIndex].InPatternLayout;
							foreach (HtmlElementData Child in ElemData.Children[ChildIndex].Children)
								RepElem.ChildrenPatterns.Add(Child.InPatternFull);
							RepeatableElements.Add(RepElem);
							ElemData.Children[ChildIndex].Repeatable = true;
							foreach (HtmlElementData SibElem in Siblings)
								SibElem.Repeatable = true;
						}
					}
                }
            }
			foreach (HtmlElementData Child in ElemData.Children)
				DiscoverRepeatablesLevel(Child);
		}
		/// <summary>
		/// Compares direct children position by position on InPatternFull, up to the shorter list,
		/// and divides the matches by the sample's child count. Example: 4 sample children, 3
		/// candidate children and 2 equal patterns give 0.5, which is not enough. Extra children on
		/// the candidate cost nothing.
		/// </summary>
		private double GetMatchProbability(HtmlElementData ElemData, HtmlElementData CandidData)
		{
			if (ElemData.Children.Count == 0 || CandidData.Children.Count == 0)
				return 0;
			int Matches = 0;
			int i;
			for (i = 0; i < ElemData.Children.Count && i < CandidData.Children.Count; i++)
			{
				if (ElemData.Children[i].InPatternFull == CandidData.Children[i].InPatternFull)
					Matches++;
			}
			double Prob = (double)Matches / (double)ElemData.Children.Count;
			return Prob;
		}
		/// <summary>
		/// The order matters. Groups are tagged first, because the filter lookups read the
		/// Repeatable DOM attribute. Filters are applied before comparing, so filtered nodes enter
		/// both comparisons already unchanged. Repeatable members are compared before stand-alone
		/// nodes, and StandAloneCompare then skips children the group pass has already cleared.
		/// </summary>
		private void CompareWatchVisit(string FilteringListFilename)
		{
			foreach (RepeatableElement RepElem in RepeatableElements)
			{
				// The result is unused; the call flags the matching saved members as Repeatable.
				GetRepeatableGroup(RepElem, VisitTree);
				List<HtmlElementData> WatchRepGroup = GetRepeatableGroup(RepElem, WatchTree);
				foreach (HtmlElementData WatchElem in WatchRepGroup)
				{
					// The template's list index is stored on every member's mapped subtree.
					MarkRepeatableContents(WatchElem, RepeatableElements.IndexOf(RepElem));
				}
			}
			// Загрузка списка, содержащего фильтруемые элементы
			Filters.Load(FilteringListFilename);
			// Помечаем отфильтрованные как неизменившиеся 
			MarkFilteredAsUnchanged();
			// Сравнение
			foreach (RepeatableElement RepElem in RepeatableElements)
			{
				List<HtmlElementData> VisitRepGroup = GetRepeatableGroup(RepElem, VisitTree);
				List<HtmlElementData> WatchRepGroup = GetRepeatableGroup(RepElem, WatchTree);
				// A member counts as seen if it equals any saved member of the same group,
				// wherever it sits in the group.
				foreach (HtmlElementData WatchElem in WatchRepGroup)
					WatchElem.NewOrChanged = IsRepeatableNewOrChanged(WatchElem, VisitRepGroup);
			}
			// Простое сравнение самостоятельных элементов 
			StandAloneCompare(WatchTree, VisitTree);
		}
		/// <summary>
		/// Walks PageTree along the template's OutPattern, then returns the children of the node
		/// reached that share the template's tag and either its InPatternLayout or a child-pattern
		/// match above 0.5, flagging each one Repeatable. Example: '_div_0_ul_1' splits into div,0
		/// and ul,1, which are followed down from the root. An empty list comes back when any step
		/// of the path is missing.
		/// </summary>
		public List<HtmlElementData> GetRepeatableGroup(RepeatableElement RepElem, HtmlElementData PageTree)
		{
            List<HtmlElementData> Group = new List<HtmlElementData>();
			// выходной паттерн: пары тэг_индекс, разделенные подчеркиванием
			string[] broken = RepElem.OutPattern.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
			List<TagIndexPair> TagIndexPairs = new List<TagIndexPair>();
			// The integer halving ignores an odd trailing token.
			for (int i = 0; i < broken.Length / 2; i++)
			{
				TagIndexPairs.Add(new TagIndexPair(broken[2 * i], broken[2 * i + 1]));
			}

			HtmlElementData ElemData = PageTree;
			for (int i = 0; i < TagIndexPairs.Count; i++)
			{
                bool Found = false;
				foreach (HtmlElementData Child in ElemData.Children)
				{
                    if (Child.TagName.ToLower() == TagIndexPairs[i].Tag.ToLower() && Child.TagIndex == TagIndexPairs[i].Index)
                    {
                        Found = true;
						ElemData = Child;
						break;
					}
				}
                if (!Found)
					return Group;
			}
			foreach (HtmlElementData E in ElemData.Children)
			{
				if (E.TagName.ToLower() == RepElem.TagName.ToLower())
				{
					if (E.InPatternLayout == RepElem.InPatternLayout)
					{
						E.Repeatable = true;
						Group.Add(E);
					}
					else
					{
						double Prob = GetElemMatchProbability(E, RepElem);
						if (Prob > .5)
						{
							E.Repeatable = true;
							Group.Add(E);
						}
					}
				}
			}
			return Group;
		}

		/// <summary>
		/// Uses the same position-by-position rule as GetMatchProbability, against the template's
		/// stored child patterns, and divides by the element's child count.
		/// </summary>
		private double GetElemMatchProbability(HtmlElementData ElemData, RepeatableElement RepElem)
		{
			if (ElemData.Children.Count == 0 || RepElem.ChildrenPatterns.Count == 0)
				return 0;
			int Matches = 0;
			int i;
			for (i = 0; i < ElemData.Children.Count && i < RepElem.ChildrenPatterns.Count; i++)
			{
				if (ElemData.Children[i].InPatternFull == RepElem.ChildrenPatterns[i])
					Matches++;
			}
			double Prob = (double)Matches / (double)ElemData.Children.Count;
			return Prob;
		}
		/// <summary>
		/// Finds the saved node at the same place: it follows WatchElem's OutPattern down
		/// VisitTree, then picks the child with the same lowercase tag and TagIndex. Returns null
		/// if any step is missing.
		/// </summary>
		private HtmlElementData GetStandAloneMirror(HtmlElementData WatchElem)
		{
            string[] broken = WatchElem.OutPattern.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
			List<TagIndexPair> TagIndexPairs = new List<TagIndexPair>();
			for (int i = 0; i < broken.Length / 2; i++)
			{
				TagIndexPairs.Add(new TagIndexPair(broken[2 * i], broken[2 * i + 1]));
			}

			HtmlElementData ElemData = VisitTree;
			for (int i = 0; i < TagIndexPairs.Count; i++)
			{
                bool Found = false;
                foreach (HtmlElementData Child in ElemData.Children)
				{
                    if (Child.TagName.ToLower() == TagIndexPairs[i].Tag.ToLower() && Child.TagIndex == TagIndexPairs[i].Index)
                    {
                        Found = true;
						ElemData = Child;
						break;
					}
				}
                if (!Found)
					return null;
			}
			foreach (HtmlElementData VisitChild in ElemData.Children)
			{
				if (VisitChild.TagName.ToLower() == WatchElem.TagName.ToLower() && VisitChild.TagIndex == WatchElem.TagIndex)
					return VisitChild;
			}
			return null;
		}

        /// <summary>
        /// Decides whether a watch group member is new. A member that is already unchanged
        /// (filtered) stays unchanged, and a member with nothing significant never counts.
        /// Otherwise the member is new unless RepeatableCompare finds an equal saved member; in
        /// that case the member and its subtree are cleared.
        /// </summary>
        private bool IsRepeatableNewOrChanged(HtmlElementData WatchElem, List<HtmlElementData> VisitRepGroup)
        {
            if (!WatchElem.NewOrChanged)
                return false;
			// Если элемент не имеет значимых внешних тэгов и почти пустой, то изменением не считается
			if (!IsElemSignificantLevel(WatchElem))
				return false;

            foreach (HtmlElementData VisitElem in VisitRepGroup)
            {
                if (RepeatableCompare(WatchElem, VisitElem))
                {
                    WatchElem.NewOrChanged = false;
					SetUnchangedLevel(WatchElem);
					return false;
                }
            }

            return true;
        }
		/// <summary>
		/// A node is significant if it has no live element to measure, has its own text, is an img
		/// at least 50 by 50, or has any significant descendant.
		/// </summary>
		private bool IsElemSignificantLevel(HtmlElementData ElemData)
		{
			if (ElemData.ElementObj == null)
				return true;
			if (ElemData.OwnText != "")
				return true;
			if (ElemData.TagName.ToLower() == "img")
			{
                Rectangle R = ElemData.ElementObj.OffsetRectangle;
				if (R.Width >= 50 && ElemData.ElementObj.OffsetRectangle.Height >= 50)
                    return true;
			}
			foreach (HtmlElementData Child in ElemData.Children)
			{
				if (IsElemSignificantLevel(Child))
					return true;
			}
			return false;
		}
        /// <summary>
        /// Tests structural equality: same tag, same child count, children equal pair by pair, then
        /// the same own text and, through CompareOwnAttributes, the same opening tag or an
        /// equivalent address. A watch node already marked unchanged counts as equal.
        /// </summary>
        private bool RepeatableCompare(HtmlElementData WatchElem, HtmlElementData VisitElem)
        {
            if (!WatchElem.NewOrChanged)
                return true;

			if (WatchElem.TagName.ToLower() != VisitElem.TagName.ToLower())
				return false;

			if (WatchElem.Children.Count != VisitElem.Children.Count)
				return false;

			for (int i = 0; i < WatchElem.Children.Count; i++)
				if (!RepeatableCompare(WatchElem.Children[i], VisitElem.Children[i]))
					return false;

			// Узлы не будут сравниваться по гифке
			if (WatchElem.Children.Count == 0 && WatchElem.OwnText == "")
			{
				// A leaf with no text that is narrower or shorter than 50 px counts as equal
				// whatever its attributes, so small images and spacers do not make an item new.
				Rectangle rc = WatchElem.ElementObj.OffsetRectangle;
				if (rc.Width < 50 || WatchElem.ElementObj.OffsetRectangle.Height < 50)
					return true;
			}

			if (WatchElem.OwnText != VisitElem.OwnText)
				return false;

            if (!CompareOwnAttributes(WatchElem, VisitElem))
                return false;

			return true;
        }
        /// <summary>
        /// Compares a stand-alone watch node with its saved counterpart, sets the node's
        /// NewOrChanged, and returns true when it counts as unchanged. Filtered nodes and
        /// CSS-hidden nodes are unchanged. Each child still flagged is compared with the saved node
        /// GetStandAloneMirror finds, and a missing one counts as new. A leaf with no text under 50
        /// px in either dimension is unchanged. Otherwise the node is changed when a child is, when
        /// its own text differs, or, for img only, when its attributes and address differ.
        /// </summary>
        private bool StandAloneCompare(HtmlElementData WatchElem, HtmlElementData VisitElem)
        {
            if (!WatchElem.NewOrChanged)
                return true;

            // Filter items are matched by lowercase tag, index and path, and a match clears the
            // whole subtree.
            if (Filters.ContainsItem(false, WatchElem.TagName.ToLower(), WatchElem.TagIndex.ToString(), WatchElem.OutPattern))
            {
                WatchElem.NewOrChanged = false;
                SetUnchangedLevel(WatchElem);
                return true;
            }
            IHTMLElement2 IElem = WatchElem.ElementObj.DomElement as IHTMLElement2;
            IHTMLCurrentStyle Style = IElem.currentStyle;
            if (Style.visibility == "hidden")				// Элементы, спрятанные CSS, изменением не считаются
            {
                WatchElem.NewOrChanged = false;
                return true;
            }

			// Дочерние элементы
            bool NewOrChangedFlag = false;
			// Children already cleared by the group pass or by a filter are skipped, so repeatable
			// content is judged only by the group pass.
			foreach (HtmlElementData WatchChild in WatchElem.Children)
			{
				if (WatchChild.NewOrChanged)
				{
					HtmlElementData VisitChild = GetStandAloneMirror(WatchChild);
					if (VisitChild == null)
					{ 
                        NewOrChangedFlag = true;
                    }
					else 
                        if (!StandAloneCompare(WatchChild, VisitChild))
					          NewOrChangedFlag = true;
				}
            }
			// Если элемент не имеет значимых внешних тэгов и почти пустой, то изменением не считается
			// Если самый большой элемент, выкладываемый картинкой меньше 50*50, не считается
			if (WatchElem.Children.Count == 0 && WatchElem.OwnText == "")
			{
				Rectangle rc = WatchElem.ElementObj.OffsetRectangle;
				if (rc.Width < 50 || WatchElem.ElementObj.OffsetRectangle.Height < 50)
 				{
                    WatchElem.NewOrChanged = false;
					return true;
				}
			}
			// Флажок изменения приравнивается флажку изменения детей
			if (NewOrChangedFlag)
	            WatchElem.NewOrChanged = true;
	        else WatchElem.NewOrChanged = false;

			// A difference in own text marks the node as changed by itself, so its whole area
			// counts in GetChangedArea.
			if (WatchElem.OwnText != VisitElem.OwnText)
            {
				WatchElem.NewOrChanged = true;
				WatchElem.NewOfChangedItself = true;
            }
            // Attribute or address changes mark only images; a link whose target changed but whose
            // text did not stays unchanged here.
            if (!CompareOwnAttributes(WatchElem, VisitElem)) 
            {
				if (WatchElem.TagName.ToLower() == "img")
				{
					WatchElem.NewOrChanged = true;
					WatchElem.NewOfChangedItself = true;
				}
            }
            return !WatchElem.NewOrChanged;
        }
        /// <summary>
        /// Equal opening tags match at once. Otherwise a, iframe and img match when CompareAddress
        /// accepts their addresses, and any other tag counts as different.
        /// </summary>
        private bool CompareOwnAttributes(HtmlElementData WatchElem, HtmlElementData VisitElem)
        {
            if (WatchElem.OwnAttributes == VisitElem.OwnAttributes)
                return true;
            switch (WatchElem.TagName.ToLower())
            {
                case "a":
                case "iframe":
                case "img":
					return CompareAddress( WatchElem.Address, VisitElem.Address);
                default:
                    return false;
            }
        }
        /// <summary>
        /// Empty addresses never match. Addresses that are equal up to the first '?' match, e.g.
        /// pic.jpg?v=1 and pic.jpg?v=2. Failing that, two addresses whose last '/'-separated
        /// segments both lack a dot also match, e.g. /news/123 and /news/124. So two addresses
        /// differ only when at least one last segment contains a dot.
        /// </summary>
        private bool CompareAddress(string WatchAddress, string VisitAddress)
        {
			if (WatchAddress == "" || VisitAddress == "")
				return false;
			string[] WBroken = WatchAddress.Split(new[] { '?' });
			string[] VBroken = VisitAddress.Split(new[] { '?' });
            if (WBroken[0] == VBroken[0])
                return true;

            string[] WParts = WatchAddress.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string[] VParts = VisitAddress.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (WParts[WParts.Length - 1].IndexOf('.') == -1 && VParts[VParts.Length - 1].IndexOf('.') == -1)
                return true;
            return false;
        }
        /// <summary>
        /// Clears NewOrChanged on all descendants but not on the node itself; callers clear that
        /// one.
        /// </summary>
        private void SetUnchangedLevel(HtmlElementData ElemData)
        {
            foreach (HtmlElementData E in ElemData.Children)
			{
                E.NewOrChanged = false;
				SetUnchangedLevel(E);
			}
        }
        /// <summary>
        /// One step of a path; the index text is converted with Convert.ToInt32.
        /// </summary>
        public class TagIndexPair
        {
            public string Tag;
            public int Index;
            public TagIndexPair(string TagParm, string IndexParm)
            {
                Tag = TagParm;
                Index = Convert.ToInt32(IndexParm);
            }
        }
		
		/// <summary>
		/// Stores the template's index as the Repeatable attribute on a member and on its
		/// descendants reachable through nodes with live elements. The filter lookups read this
		/// attribute later.
		/// </summary>
		private void MarkRepeatableContents(HtmlElementData ElemData, int GroupIndex)
		{
            if (ElemData.ElementObj == null)
                return;
			ElemData.ElementObj.SetAttribute("Repeatable", GroupIndex.ToString());
			foreach (HtmlElementData Elem in ElemData.Children)
				MarkRepeatableContents(Elem, GroupIndex);
		}
        /// <summary>
        /// Given a live element inside a group member, returns the matching live element from every
        /// member of that group in WatchTree. It uses the Repeatable, TagIndex and OutPattern
        /// attributes set during mapping and comparison.
        /// </summary>
        public List<HtmlElement> GetFilteringSiblings(HtmlElement Elem)
        {
            List<HtmlElement> Siblings = new List<HtmlElement>();
            int GroupIndex = Convert.ToInt32(Elem.GetAttribute("Repeatable"));
            RepeatableElement RepElem = RepeatableElements[GroupIndex];
            string TagName = Elem.TagName.ToLower();
            int TagIndex = Convert.ToInt32(Elem.GetAttribute("TagIndex"));
            string OutPattern = Elem.GetAttribute("OutPattern");
            string RelPattern = OutPattern;
            // Removes the group's own path from the front, then drops the next tag and index pair,
            // which is the group member itself. What stays is the path from inside the member.
            // Each member is then searched for an element with the same tag, index and inner path.
            if (RelPattern.StartsWith(RepElem.OutPattern, StringComparison.Ordinal))
                RelPattern = RelPattern.Substring(RepElem.OutPattern.Length);
            // Example: a template path of '_div_0' and an element path of '_div_0_li_2_span_0'
            // leave '_li_2_span_0', then '_span_0' after dropping li,2. In member li 5, the node
            // with path '_div_0_li_5_span_0' and the same tag and index then matches.
            string[] broken = RelPattern.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            RelPattern = "";
            for (int i = 2; i < broken.Length; i++)
                RelPattern = RelPattern + '_' + broken[i];
            List<HtmlElementData> Group = GetRepeatableGroup(RepElem, WatchTree);
            foreach (HtmlElementData GroupElem in Group)
            {
                HtmlElement Sibling = GetSiblingInGroup(GroupElem, TagName, TagIndex, RelPattern, GroupElem.OutPattern);
                if (Sibling != null)
                    Siblings.Add(Sibling);
            }
            return Siblings;
        }
        /// <summary>
        /// Searches one member's subtree depth first. GroupPattern is the member's own OutPattern,
        /// so stripping it and the next pair gives each node's path relative to its member, as in
        /// GetFilteringSiblings. Returns the first match's live element.
        /// </summary>
        private HtmlElement GetSiblingInGroup(HtmlElementData Elem, string TagName, int TagIndex, string RelPattern, string GroupPattern)
        {
            string Pattern = Elem.OutPattern;
            if (Pattern.StartsWith(GroupPattern, StringComparison.Ordinal))
                Pattern = Pattern.Substring(GroupPattern.Length);
            string[] broken = Pattern.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            Pattern = "";
            for (int i = 2; i < broken.Length; i++)
                Pattern = Pattern + '_' + broken[i];

            if (Elem.TagName.ToLower() == TagName && Elem.TagIndex == TagIndex && Pattern == RelPattern)
            {
                return Elem.ElementObj;
            }
			foreach (HtmlElementData Child in Elem.Children)
			{
                HtmlElement Sibling = GetSiblingInGroup(Child, TagName, TagIndex, RelPattern, GroupPattern);
                if (Sibling != null)
                    return Sibling;
			}
            return null;
        }
        /// <summary>
        /// Returns the live element of the first node, searching depth first from the body's
        /// children, whose tag, index text and path equal the filter item's; returns null when none
        /// does.
        /// </summary>
        public HtmlElement FindStandAloneFiltered(FilteringItem FItem)
        {
            foreach (HtmlElementData Child in WatchTree.Children)
            {
                HtmlElementData ElemData = FindStandAloneFilteredLevel(Child, FItem);
                if (ElemData != null)
                    return ElemData.ElementObj;
            }
            return null;
        }
        public HtmlElementData FindStandAloneFilteredLevel(HtmlElementData ElemData, FilteringItem FItem)
        {
            if (ElemData.TagName == FItem.TagName && ElemData.TagIndex.ToString() == FItem.TagIndex && ElemData.OutPattern == FItem.OutPattern)
				{
                return ElemData;
				}
            foreach (HtmlElementData Child in ElemData.Children)
            {
                HtmlElementData FoundElem = FindStandAloneFilteredLevel(Child, FItem);
                if (FoundElem != null)
                    return FoundElem;
            }
            return null;
        }
        /// <summary>
        /// Finds the first node that matches the filter item and carries a non-empty Repeatable
        /// attribute, then returns its counterparts in every group member. Returns an empty list
        /// when no such node is found.
        /// </summary>
        public List<HtmlElement> FindRepeatableFiltered(FilteringItem FItem)
        {
            HtmlElementData ElemData = null;
            foreach (HtmlElementData Child in WatchTree.Children)
            {
                ElemData = FindRepeatableFilteredLevel(Child, FItem);
                if (ElemData != null)
                    break;
            }
            if (ElemData != null)
            {
                return GetFilteringSiblings(ElemData.ElementObj);
            }
            return new List<HtmlElement>();
        }
        public HtmlElementData FindRepeatableFilteredLevel(HtmlElementData ElemData, FilteringItem FItem)
        {
            if (ElemData.TagName == FItem.TagName && ElemData.TagIndex.ToString() == FItem.TagIndex && ElemData.OutPattern == FItem.OutPattern)
            {
                if (ElemData.ElementObj.GetAttribute("Repeatable") != "")
                    return ElemData;
            }
            foreach (HtmlElementData Child in ElemData.Children)
            {
                HtmlElementData FoundElem = FindRepeatableFilteredLevel(Child, FItem);
                if (FoundElem != null)
                    return FoundElem;
            }
            return null;
        }
        /// <summary>
        /// Applies each filter item by clearing NewOrChanged on what it names: either one
        /// stand-alone node, or the same position in every member of a group.
        /// </summary>
        private void MarkFilteredAsUnchanged()
        {
			foreach (FilteringItem FItem in Filters.Items)
                if (FItem.Repeatable)
                    MarkRepeatableAsUnchanged(FItem);
                else
                    MarkStandAloneAsUnchanged(FItem);
        }
		/// <summary>
		/// Only the first matching node is cleared, together with its subtree.
		/// </summary>
		private void MarkStandAloneAsUnchanged(FilteringItem FItem)
        {
            foreach (HtmlElementData Child in WatchTree.Children)
            {
                HtmlElementData ElemData = FindStandAloneFilteredLevel(Child, FItem);
                if (ElemData != null)
                {
                    ElemData.NewOrChanged = false;
                    SetUnchangedLevel(ElemData);
					break;
                }
            }
        }
        /// <summary>
        /// Locates the node by tag, index and path alone, then clears it and its counterparts in
        /// every member of its group, each with its subtree. A node with no Repeatable attribute
        /// yields no counterparts, so nothing is cleared.
        /// </summary>
        private void MarkRepeatableAsUnchanged(FilteringItem FItem)
        {
            HtmlElementData ElemData = null;
            foreach (HtmlElementData Child in WatchTree.Children)
            {
                ElemData = FindStandAloneFilteredLevel(Child, FItem);
                if (ElemData != null)
                    break;
            }
            if (ElemData == null)
                return;
            List<HtmlElementData> Siblings = GetFilteringSiblingsData(ElemData);
            foreach (HtmlElementData Elem in Siblings)
            {
                Elem.NewOrChanged = false;
                SetUnchangedLevel(Elem);
            }
        }
        /// <summary>
        /// Works like GetFilteringSiblings but on data nodes. It relies on the Repeatable attribute
        /// written by MarkRepeatableContents earlier in CompareWatchVisit, and returns an empty
        /// list for a node with no live element or without that attribute.
        /// </summary>
        public List<HtmlElementData> GetFilteringSiblingsData(HtmlElementData BaseElem)
        {
            List<HtmlElementData> Siblings = new List<HtmlElementData>();
            if (BaseElem.ElementObj == null)
                return Siblings;
            string GroupIndex = BaseElem.ElementObj.GetAttribute("Repeatable");
            if (GroupIndex == "")
                return Siblings;
            int Index = Convert.ToInt32(BaseElem.ElementObj.GetAttribute("Repeatable"));
            RepeatableElement RepElem = RepeatableElements[Index];
            string OutPattern = BaseElem.OutPattern;
            string RelPattern = OutPattern;
            if (RelPattern.StartsWith(RepElem.OutPattern, StringComparison.Ordinal))
                RelPattern = RelPattern.Substring(RepElem.OutPattern.Length);
            string[] broken = RelPattern.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            RelPattern = "";
            for (int i = 2; i < broken.Length; i++)
                RelPattern = RelPattern + '_' + broken[i];
            List<HtmlElementData> Group = GetRepeatableGroup(RepElem, WatchTree);
            foreach (HtmlElementData GroupElem in Group)
            {
				HtmlElementData Sibling = GetSiblingDataInGroup(GroupElem, BaseElem.TagName, BaseElem.TagIndex, RelPattern, GroupElem.OutPattern);
                if (Sibling != null)
                    Siblings.Add(Sibling);
            }
            return Siblings;
        }
        /// <summary>
        /// Runs the same search as GetSiblingInGroup but returns the node instead of its live
        /// element.
        /// </summary>
        private HtmlElementData GetSiblingDataInGroup(HtmlElementData Elem, string TagName, int TagIndex, string RelPattern, string GroupPattern)
        {
            string Pattern = Elem.OutPattern;
            if (Pattern.StartsWith(GroupPattern, StringComparison.Ordinal))
                Pattern = Pattern.Substring(GroupPattern.Length);
            string[] broken = Pattern.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            Pattern = "";
            for (int i = 2; i < broken.Length; i++)
                Pattern = Pattern + '_' + broken[i];

            if (Elem.TagName.ToLower() == TagName && Elem.TagIndex == TagIndex && Pattern == RelPattern)
            {
                return Elem;
            }
            foreach (HtmlElementData Child in Elem.Children)
            {
                HtmlElementData Sibling = GetSiblingDataInGroup(Child, TagName, TagIndex, RelPattern, GroupPattern);
                if (Sibling != null)
                    return Sibling;
            }
            return null;
        }
		/// <summary>
		/// Captures the document's scroll and the body's offset first, because CalElemRects adds
		/// both to every rectangle.
		/// </summary>
		public void CalcPageElemRects()
		{			
			IHTMLDocument3 Doc = WatchTree.ElementObj.Document.DomDocument as IHTMLDocument3;
			IHTMLElement2 DocumentElem = Doc.documentElement as IHTMLElement2;
			DocumentScrollPos.X = DocumentElem.scrollLeft;
			DocumentScrollPos.Y = DocumentElem.scrollTop;
			BodyOffset.X = WatchTree.ElementObj.ScrollLeft - WatchTree.ElementObj.ClientRectangle.Left;
			BodyOffset.Y = WatchTree.ElementObj.ScrollTop - WatchTree.ElementObj.ClientRectangle.Top;
			
			// The body's own rectangle is measured too: GetRequiredChangedArea compares with it.
			CalElemRects(WatchTree);
		}
		/// <summary>
		/// Sets ElemRect from getBoundingClientRect, which is relative to the viewport, plus the
		/// body offset and the document scroll, so the box matches absolute positions inside the
		/// body. Example: a top of 100 in the viewport, with the document scrolled 300 and a zero
		/// body offset, gives 400. Any failure leaves a zero rectangle, which RedBorderElemLevel
		/// skips, and nodes without a live element keep their previous rectangle.
		/// </summary>
		private void CalElemRects(HtmlElementData ElemData)
		{
            if (ElemData.ElementObj == null)
                return;
            try
            {
                IHTMLElement2 HElem = ElemData.ElementObj.DomElement as IHTMLElement2;
                IHTMLRect IRect = HElem.getBoundingClientRect();
                ElemData.ElemRect = new Rectangle(
                    IRect.left + BodyOffset.X + DocumentScrollPos.X,
                    IRect.top + BodyOffset.Y + DocumentScrollPos.Y,
                    IRect.right - IRect.left,
                    IRect.bottom - IRect.top);
                IHTMLCurrentStyle style = HElem.currentStyle;
	            // Обработка скроллов
				if (NoOverflowTags.Contains(ElemData.TagName.ToUpper()))
				{
					if (HElem.scrollWidth > ElemData.ElemRect.Width || HElem.scrollHeight > ElemData.ElemRect.Height)
						ElemData.HasSrollContent = true;
				}
				else if (style.overflow == "scroll" || style.overflow == "auto")
				{
					// Other tags count as scrolling only when overflow is scroll or auto and the
					// content exceeds the box by more than 40 px.
					if ((HElem.scrollWidth - ElemData.ElemRect.Width > 40) || (HElem.scrollHeight - ElemData.ElemRect.Height > 40))
						ElemData.HasSrollContent = true;
				}
                // Обработка дочерних тэгов
	            foreach (HtmlElementData ChildElem in ElemData.Children)
	            {
		            CalElemRects(ChildElem);
		            // Unless overflow is hidden, the box grows to fit a child that is larger than
		            // both the box and the element's scroll size. For example, a box 200 wide with
		            // a child 300 wide and a scrollWidth of 250 gets width 300. Only the size
		            // grows, not the position.
		            if (style.overflow != "hidden")
		            {
			            if (ChildElem.ElemRect.Width > ElemData.ElemRect.Width && HElem.scrollWidth < ChildElem.ElemRect.Width)
				            ElemData.ElemRect.Width = ChildElem.ElemRect.Width;
			            if (ChildElem.ElemRect.Height > ElemData.ElemRect.Height && HElem.scrollHeight < ChildElem.ElemRect.Height)
				            ElemData.ElemRect.Height = ChildElem.ElemRect.Height;
		            }
	            }
            }
            catch (Exception E)
            {
                ElemData.ElemRect = new Rectangle(0, 0, 0, 0);
            }
		}
        /// <summary>
        /// Walks top down over nodes that are still flagged, skipping zero-size boxes and boxes
        /// lying fully above or left of the page origin. A node is outlined when it is repeatable,
        /// changed by itself, has scrolling content, or its share of changed area reaches
        /// GetRequiredChangedArea. An outlined node's children are not visited, so one border
        /// covers them all; otherwise its children are tried.
        /// </summary>
        private void RedBorderElemLevel(HtmlElementData ElemData)
        {
            if (!ElemData.NewOrChanged)
                return;
            if (ElemData.ElemRect.Width == 0 || ElemData.ElemRect.Height == 0)
                return;
            if (ElemData.ElemRect.Right < 0 || ElemData.ElemRect.Bottom < 0)
                return;  
			bool Mark = false;
			if (ElemData.Repeatable)
				Mark = true;
            else
                if (ElemData.NewOfChangedItself)
                    Mark = true;
                else
                {
                    double Total = ElemData.ElemRect.Width * ElemData.ElemRect.Height;
                    if (Total != 0)
                    {
                        if (ElemData.HasSrollContent)
                            Mark = true;
                        else
                        {
                            // Example: a 400 by 300 box with 90000 px² of self-changed descendants
                            // has a share of 0.75. If the box covers 30% of the body, its
                            // threshold is 0.75, so it is outlined.
                            double Changed = GetChangedArea(ElemData) / Total;
                            if (Changed >= GetRequiredChangedArea(ElemData))
                                Mark = true;
                        }
                    }
                }
            if (Mark)
            {
                // The outline is four 2 px absolutely positioned divs along the box edges,
                // appended to the body with rising z-index values.
                HtmlElement MarkElem = WatchTree.ElementObj.Document.CreateElement("div");
                MarkElem.Style = "background-color:red; font-size:1px; position:absolute; left:" + ElemData.ElemRect.Left
                    + "px; top:" + ElemData.ElemRect.Top + "px; width:" + ElemData.ElemRect.Width + "px; height:2px; z-index:1001";
                WatchTree.ElementObj.AppendChild(MarkElem);
                HtmlElement MarkElemBottom = WatchTree.ElementObj.Document.CreateElement("div");
                MarkElemBottom.Style = "background-color:red; font-size:1px; position:absolute; left:" + ElemData.ElemRect.Left
                    + "px; top:" + (ElemData.ElemRect.Bottom - 2) + "px; width:" + ElemData.ElemRect.Width + "px; height:2px; z-index:1002";
                WatchTree.ElementObj.AppendChild(MarkElemBottom);
                HtmlElement MarkElemLeft = WatchTree.ElementObj.Document.CreateElement("div");
                MarkElemLeft.Style = "background-color:red; font-size:1px; position:absolute; left:" + ElemData.ElemRect.Left
                    + "px; top:" + ElemData.ElemRect.Top + "px; width: 2px; height:" + ElemData.ElemRect.Height + "px; z-index:1003";
                WatchTree.ElementObj.AppendChild(MarkElemLeft);
                HtmlElement MarkElemRight = WatchTree.ElementObj.Document.CreateElement("div");
                MarkElemRight.Style = "background-color:red; font-size:1px; position:absolute; left:" + (ElemData.ElemRect.Right - 2) +
                    "px; top:" + ElemData.ElemRect.Top + "px; width: 2px; z-index:1004;" + "height:" + ElemData.ElemRect.Height + "px";
                WatchTree.ElementObj.AppendChild(MarkElemRight);
                NewsMarker NM = new NewsMarker();
                NM.LeftBorder = MarkElemLeft;
                NM.RightBorder = MarkElemRight;
                NM.TopBorder = MarkElem;
                NM.BottomBorder = MarkElemBottom;
                NewsMarkers.Add(NM);
                // Records that at least one outline was drawn; FindChanges and MarkNews return
                // this flag.
                WatchTree.NewOrChanged = true;
            }
            else
                foreach (HtmlElementData ChildElem in ElemData.Children)
                    RedBorderElemLevel(ChildElem);
        }

        /// <summary>
        /// Returns the share of an element's area that must have changed. With no body area, it is
        /// 0.75. A box under half the body needs 0.25 if it is below 10000 px², otherwise 0.75. A
        /// box over three quarters of the body needs 1.0. In between, the need is the share plus
        /// 0.25, so a share of 0.6 needs 0.85.
        /// </summary>
        private double GetRequiredChangedArea(HtmlElementData ElemData)
        {
            double BodyTotal = WatchTree.ElemRect.Width * WatchTree.ElemRect.Height;
            if (BodyTotal == 0)
                return 0.75;
            double Total = ElemData.ElemRect.Width * ElemData.ElemRect.Height;
            double Part = Total / BodyTotal;
            if (Part < .5)
            {
				if (Total < 10000)
                return 0.25;
				return 0.75;
            }
            else if (Part > .75)
                return 1.0;
            else return Part + 0.25;
        }
        /// <summary>
        /// Sums the areas of nodes changed by themselves. Such a node counts its whole box and its
        /// descendants are not added, so no area is counted twice along one branch.
        /// </summary>
        private int GetChangedArea(HtmlElementData ElemData)
        {
            if (ElemData.NewOfChangedItself)
                return ElemData.ElemRect.Width * ElemData.ElemRect.Height;
            int Area = 0;
			foreach (HtmlElementData Child in ElemData.Children)
                Area += GetChangedArea(Child);
            return Area;
        }
        /// <summary>
        /// Tag is the full tag text, and TagBegin is its offset in OwnText at the time it was
        /// found.
        /// </summary>
        public class OpenTagData
        {
            public string Tag;
            public string TagName;
            public int TagBegin;
        }
		/// <summary>
		/// The four border divs drawn for one outlined element, appended to the body by
		/// RedBorderElemLevel.
		/// </summary>
		public class NewsMarker
		{
			public HtmlElement LeftBorder;
            public HtmlElement RightBorder;
            public HtmlElement TopBorder;
            public HtmlElement BottomBorder;
		}
	}
}
