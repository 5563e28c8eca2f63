/*
 * Runs text search across the reader's pages and marks matches with translucent rectangles. Find
 * steps page by page, wrapping at either end, and calls FindNextMatch, which keeps one WordsMap
 * for the page being searched so repeated calls with the same page and text continue from its
 * current word. When matches turn up, HighlightMatch turns them into one rectangle per text block
 * via GetRectangleFromTextBlock, and ScrollToFindWords brings the first into view.
 * findRectangleList records which page each rectangle sits on so ClearPagesForFindRectangles can
 * remove them later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Windows.Media;

namespace Galvavio.Silverlight
{
    public class Search : ISearch
    {
        Page page;
        SearchDirection searchDirection;
        MatchCase matchCase = MatchCase.No;
        FindWholeWordsOnly findWholeWordsOnly = FindWholeWordsOnly.No;

        /// <summary>
        /// Page range of the current search: it began on firstSearchPageIdx and stops after
        /// lastSearchPageIdx, the last page reached before wrapping back to the start; both stay -1
        /// until the first Find.
        /// </summary>
        int firstSearchPageIdx = -1;
        int lastSearchPageIdx = -1;

        /// <summary>
        /// searchPageIdx is the page being searched now; previousSearchedPageIdx and
        /// lastSearchedText record the page and text the current wordsMap was built for, which is
        /// how Find and FindNextMatch tell a continued search from a new one.
        /// </summary>
        int searchPageIdx = -1;
        int previousSearchedPageIdx = -1;
        string lastSearchedText = string.Empty;

        /// <summary>
        /// The word map of the page last searched and the page object it was built from; comparing
        /// that object detects a different page object now sitting at the same index.
        /// </summary>
        WordsMap wordsMap;
        CustomPage wordsMapPage;
        /// <summary>
        /// Matches returned by the last FindForward or FindBackward call; HighlightMatch empties it
        /// as it consumes them.
        /// </summary>
        List<Pair> findWordsInfoList = new List<Pair>();

        /// <summary>
        /// Maps each highlight rectangle drawn to the index of the page whose selection canvas
        /// holds it.
        /// </summary>
        Dictionary<Rectangle, int> findRectangleList = new Dictionary<Rectangle, int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Search"/> class.
        /// </summary>
        /// <param name="page">The page.</param>
        public Search(Page page)
        {
            this.page = page;

        }

        public void Find(string text)
        {
            // Text made only of separators has no words to look for, so it returns before any
            // state or highlight changes.
            if (text.Split(WordsMap.WordSeparators, StringSplitOptions.RemoveEmptyEntries).Length == 0)
            {
                return;
            }

            searchPageIdx = page.getCurrentPageNumber();

            // Only the record of rectangles is dropped here; the previously searched page's
            // selection canvas is emptied just below, if that page is still loaded.
            this.findRectangleList.Clear();

            if ((previousSearchedPageIdx >= 0) && (previousSearchedPageIdx < page.getPageCount()) && page.GetPages().ContainsKey(previousSearchedPageIdx))
            {
                page.GetPages()[previousSearchedPageIdx].SelectionCanvas.Children.Clear();
            }

            // A new range is set when the text changed or the current page is not the one last
            // searched; otherwise the search continues inside the existing range from where the
            // last match left off.
            if (!lastSearchedText.Equals(text, StringComparison.CurrentCulture) ||  previousSearchedPageIdx != page.getCurrentPageNumber())
            {
                firstSearchPageIdx = page.getCurrentPageNumber();

                // lastSearchPageIdx is the start page's neighbour against the direction, with wrap
                // at both ends. With 5 pages, forward from 2 gives 1 and from 0 gives 4, backward
                // from 2 gives 3 and from 4 gives 0.
                if (this.searchDirection == SearchDirection.Forward)
                {
                    lastSearchPageIdx = (firstSearchPageIdx + page.getPageCount() - 1) % page.getPageCount();
                }
                else
                {
                    lastSearchPageIdx = (firstSearchPageIdx + 1) % page.getPageCount();
                }
            }

            FindNextMatch(text);
            // Walks one page at a time in the search direction, wrapping from the last page to 0
            // or from 0 to the last, until a page yields matches or lastSearchPageIdx has been
            // searched. With 5 pages, forward from 2 searches 2, 3, 4, 0, 1 and stops.
            while (findWordsInfoList.Count == 0 && searchPageIdx != lastSearchPageIdx)
            {
                if (this.searchDirection == SearchDirection.Forward)
                {
                    if (searchPageIdx == page.getPageCount() - 1)
                    {
                        searchPageIdx = 0;
                    }
                    else
                    {
                        searchPageIdx++;
                    }

                    FindNextMatch(text);
                }
                else
                {
                    if (searchPageIdx == 0)
                    {
                        searchPageIdx = page.getPageCount() - 1;
                    }
                    else
                    {
                        searchPageIdx--;
                    }

                    FindNextMatch(text);
                }
            }

            // Nothing found in the whole range: the message is queued on the dispatcher rather
            // than shown inline, and the open views return to the page where the search began.
            if (findWordsInfoList.Count == 0 && searchPageIdx == lastSearchPageIdx)
            {
                page.Dispatcher.BeginInvoke(ShowNotFoundTextMessage);

                // The next Find on this page starts over from the first word going forward, or
                // from the last word going backward.
                wordsMap.CurrentWordIdx = this.searchDirection == SearchDirection.Forward ? -1 : wordsMap.Words.Count;

                if (page.allPagesMode.IsOpen)
                {
                    page.allPagesMode.GoToPage(firstSearchPageIdx);
                }

                if (page.onePageMode.IsOpen)
                {
                    page.onePageMode.GoToPage(firstSearchPageIdx);
                }

                return;
            }

            HighlightMatch();

            if (page.allPagesMode.IsOpen)
            {
                page.allPagesMode.GoToPage(page.allPagesMode.CurrentPageIdx);
            }

            if (page.onePageMode.IsOpen)
            {
                page.onePageMode.GoToPage(page.onePageMode.CurrentPageIdx);
            }

            ScrollToFindWords();
        }

        /// <summary>
        /// Searches only the page at searchPageIdx. When the page, text or page object changed it
        /// rebuilds the WordsMap, shows that page in any open view and puts CurrentWordIdx before
        /// the first word going forward or after the last going backward; then it asks the map for
        /// the next match from there. Matches go to findWordsInfoList; it returns false only when
        /// the text has words but none matched.
        /// </summary>
        private bool FindNextMatch(string text)
        {
            string[] words = text.Split(WordsMap.WordSeparators,StringSplitOptions.RemoveEmptyEntries);
            if (words == null)
            {
                return true;
            }

            if (words.Length == 0)
            {
                return true;
            }

            // A WordsMap is rebuilt when the page, the text or the page shown at that index changes,
            // which lets a repeated Find on the same page continue from CurrentWordIdx.
            if (searchPageIdx != previousSearchedPageIdx || !lastSearchedText.Equals(text, StringComparison.CurrentCulture) || page.GetPages()[searchPageIdx] != wordsMapPage)
            {
                previousSearchedPageIdx = searchPageIdx;
                if (page.allPagesMode.IsOpen)
                {
                    page.allPagesMode.GoToPage(searchPageIdx);
                }

                if (page.onePageMode.IsOpen)
                {
                    page.onePageMode.GoToPage(searchPageIdx);
                }
                wordsMapPage = page.GetPages()[searchPageIdx];
                wordsMap = new WordsMap(wordsMapPage);

                if (this.searchDirection == SearchDirection.Forward)
                {
                    wordsMap.CurrentWordIdx = -1;
                }
                else
                {
                    wordsMap.CurrentWordIdx = wordsMap.Words.Count;
                }

                lastSearchedText = text;
            }

            if (this.searchDirection == SearchDirection.Forward)
            {
                findWordsInfoList = wordsMap.FindForward(words, matchCase, findWholeWordsOnly);
            }
            else
            {
                findWordsInfoList = wordsMap.FindBackward(words, matchCase, findWholeWordsOnly);
            }
            if (findWordsInfoList.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Consecutive matches sharing a ChildBlockId, that is lying in the same text block, become
        /// one rectangle on the searched page's selection canvas, each recorded against that page.
        /// Matches in blocks A, A, B give two rectangles.
        /// </summary>
        private void HighlightMatch()
        {
            if (findWordsInfoList.Count == 0)
            {
                return;
            }

            List<Pair> wordInfo = new List<Pair>();
            while (findWordsInfoList.Count != 0)
            {
     
                //if the words is in different  text line it belong to another  wordInfo list
                int childId = findWordsInfoList[0].ChildBlockId;
                // The break after the removal is what keeps this condition from reading element 0
                // of an empty list, since the index is evaluated before the Count test.
                while (findWordsInfoList[0].ChildBlockId == childId && findWordsInfoList.Count != 0)
                {
                    wordInfo.Add(findWordsInfoList[0]);
                    findWordsInfoList.RemoveAt(0);
                    if (findWordsInfoList.Count == 0)
                    {
                        break;
                    }
                }

                Rectangle findRectangle = GetRectangleFromTextBlock(wordInfo);

                page.GetPages()[searchPageIdx].SelectionCanvas.Children.Add(findRectangle);

                findRectangleList.Add(findRectangle, searchPageIdx);

                wordInfo = new List<Pair>();
            }
        }

        public SearchDirection SearchDirection
        {
            get { return searchDirection;}
            set { searchDirection = value;}
        }

        public MatchCase MatchCase
        {
            get { return matchCase;}
            set { matchCase = value;}
        }

        public FindWholeWordsOnly FindWholeWordsOnly
        {
            get { return findWholeWordsOnly; }
            set { findWholeWordsOnly = value; }
        }

        /// <summary>
        /// Gets the rectangle from text block.
        /// </summary>
        /// <param name="wordInfo">The word info.</param>
        /// <returns></returns>
        private Rectangle GetRectangleFromTextBlock(List<Pair> wordInfo)
        {
            int child_id = wordInfo[0].ChildBlockId;

            TextBlock textBlock = new TextBlock();

            PageData pageData = page.GetPages()[searchPageIdx].PageData;

            TextData textData = (TextData)pageData.GetChildById(child_id);

            textBlock.Text = textData.Text;
            textBlock.FontSize = textData.Size;

            if (textData.FontSource != null)
            {
                textBlock.FontSource = textData.FontSource;
            }

            textBlock.FontStyle = textData.FontStyle;
            textBlock.FontWeight = textData.FontWeight;
            textBlock.FontFamily = textData.FontFamily;

            MatrixTransform renderTransform = new MatrixTransform();
            renderTransform.Matrix = textData.Transform;

            // The point at X and the top of the text (baseline Y minus ascent minus 2) is put
            // through the block's matrix, and the result becomes the translation of a matrix that
            // keeps the original scale, rotation and skew.
            Point newPoint = renderTransform.Transform(new Point(textData.X, textData.Y - textData.Ascent - 2));
            renderTransform.Matrix = new Matrix(textData.Transform.M11, textData.Transform.M12, textData.Transform.M21, textData.Transform.M22, newPoint.X, newPoint.Y);
            textBlock.RenderTransform = renderTransform;

            Dictionary<string, FontResource> fontResourcesMap = page.pageBuilder.GetFontResourcesMap();

            int startFindPosition = 0;
            int lastFindPosition = 0;
            // Going backward the matches arrive last word first, so the first and last list
            // entries swap roles. For a block "hello world foo" with "world" at position 6, start
            // is 6 and end is 6 + 5 = 11.
            if (this.searchDirection == SearchDirection.Forward)
            {
                startFindPosition = wordInfo[0].TextBlockPosition;
                lastFindPosition = wordInfo[wordInfo.Count - 1].TextBlockPosition + wordInfo[wordInfo.Count - 1].Word.Length;
            }
            else
            {
                startFindPosition = wordInfo[wordInfo.Count - 1].TextBlockPosition;
                lastFindPosition = wordInfo[0].TextBlockPosition + wordInfo[0].Word.Length;
            }
            Rect absoluteBoundingBox = page.GetPages()[searchPageIdx].GetRectInPage(textBlock);

            // need some information about font family and width of space character
            try
            {
                // The box is narrowed only when a font resource matches the block's family, italic
                // and bold flags: widths of characters before the start, tabs excepted, move X
                // right and shrink Width, and widths from the end to the text's end shrink Width.
                // In the example characters 0 to 5 move the left edge and 11 to 14 pull in the
                // right; any exception leaves the box as far as it had been narrowed.
                foreach (FontResource fontResource in fontResourcesMap.Values)
                {
                    if (fontResource.familyName.Equals(textBlock.FontFamily.Source))
                    {
                        if (fontResource.italic == (textBlock.FontStyle == FontStyles.Italic) && fontResource.bold == (textBlock.FontWeight == FontWeights.Bold))
                        {
                            for (int i = 0; i < startFindPosition; i++)
                            {
                                if (textBlock.Text[i] != '\t')
                                {
                                    double widthOfChar = page.GetPages()[searchPageIdx].GetCharWidthInTextBlock(textBlock.Text[i], textBlock);

                                    absoluteBoundingBox.Width -= widthOfChar;
                                    absoluteBoundingBox.X += widthOfChar;
                                }
                            }

                            for (int i = lastFindPosition; i < textBlock.Text.Length; i++)
                            {
                               double widthOfChar = page.GetPages()[searchPageIdx].GetCharWidthInTextBlock(textBlock.Text[i], textBlock);
                               absoluteBoundingBox.Width -= widthOfChar;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            Rectangle findRectangle = new Rectangle();

            Canvas.SetTop(findRectangle, absoluteBoundingBox.Y);
            Canvas.SetLeft(findRectangle, absoluteBoundingBox.X);
            // ZIndex 1 puts the rectangle above selection canvas children left at the default 0.
            Canvas.SetZIndex(findRectangle, 1);

            findRectangle.Width = absoluteBoundingBox.Width;
            findRectangle.Height = absoluteBoundingBox.Height;
            findRectangle.HorizontalAlignment = HorizontalAlignment.Left;
            findRectangle.VerticalAlignment = VerticalAlignment.Top;
            // The measuring TextBlock is only kept in Tag; it is never added to a canvas here.
            findRectangle.Tag = textBlock;
           
            // Alpha 50 out of 255 makes the blue fill translucent over the text.
            Color color = Colors.Blue;
            color.A = 50;
            findRectangle.Fill = new SolidColorBrush(color);

            return findRectangle;
        }

        /// <summary>
        /// Find queues this on the page dispatcher when nothing matched; the message text comes
        /// from page.messageTextBoxText.
        /// </summary>
        public void ShowNotFoundTextMessage()
        {
            MessageBox.Show("   " + page.messageTextBoxText + "  \t\n\n\n", "Galvavio.Reader", MessageBoxButton.OK);
        }

        /// <summary>
        /// Removes each recorded rectangle from its page's selection canvas, skipping pages no
        /// longer in the pages map or a null map, then forgets them all.
        /// </summary>
        public void ClearPagesForFindRectangles()
        {
            Dictionary<int, CustomPage> pages = page.GetPages();
            foreach (Rectangle rectangle in findRectangleList.Keys)
            {
                if (pages != null && pages.ContainsKey(findRectangleList[rectangle]))
                {
                    pages[findRectangleList[rectangle]].RemoveElementFromSelectionCanvas(rectangle);
                }
            }
            findRectangleList.Clear();
        }

        /// <summary>
        /// Returns the first rectangle for that page in the dictionary's enumeration order, or null
        /// when the page has none.
        /// </summary>
        public Rectangle GetFirstRectangleFromPage(int pageIdx)
        {
            foreach (Rectangle rectangle in findRectangleList.Keys)
            {
                if (findRectangleList[rectangle] == pageIdx)
                {
                    return rectangle;
                }
            }

            return null;
        }

        /// <summary>
        /// Scrolls each open view to the top-left corner of the first highlight on the searched
        /// page, and does nothing when that page has none.
        /// </summary>
        private void ScrollToFindWords()
        {
            Rectangle rectangle = GetFirstRectangleFromPage(searchPageIdx);
            if (rectangle == null)
            {
                return;
            }

            if (page.allPagesMode.IsOpen)
            {
                page.allPagesMode.ScrollToXY(Canvas.GetLeft(rectangle), Canvas.GetTop(rectangle));
            }

            if (page.onePageMode.IsOpen)
            {
                page.onePageMode.ScrollToXY(Canvas.GetLeft(rectangle), Canvas.GetTop(rectangle));
            }
        }
    }
}
