using System;
using System.Collections.Generic;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Word index of one page: every word of the page's texts, in document order, as a Pair of the
    /// word, the id of its TextData and the word's character position in that text. The search
    /// steps through it from CurrentWordIdx, forward or backward.
    /// </summary>
    public class WordsMap
    {
        /// <summary>
        /// Splits both the page texts and the searched text, so punctuation next to a word does
        /// not keep it from matching as a whole word.
        /// </summary>
        public static readonly char[] WordSeparators = new char[] { ' ', '\t', '\r', '\n', '.', ',', ';', ':', '!', '?', '(', ')', '"' };

        private List<Pair> words = new List<Pair>();
        private int currentWordIdx = -1;

        public WordsMap(CustomPage page)
        {
            // A page grid without its PageData (built by an add-in) has no words.
            if (page.PageData == null)
            {
                return;
            }
            foreach (ObjectData objectData in page.PageData.GetChildrenByType(typeof(TextData)))
            {
                string text = ((TextData)objectData).Text;
                int position = 0;
                foreach (string word in text.Split(WordSeparators, StringSplitOptions.RemoveEmptyEntries))
                {
                    position = text.IndexOf(word, position, StringComparison.Ordinal);
                    words.Add(new Pair(word, objectData.getID, position));
                    position += word.Length;
                }
            }
        }

        /// <summary>
        /// Index of the first word of the last match; -1 or Words.Count before the first search.
        /// </summary>
        public int CurrentWordIdx
        {
            get { return this.currentWordIdx; }
            set { this.currentWordIdx = value; }
        }

        public List<Pair> Words
        {
            get { return this.words; }
        }

        /// <summary>
        /// First match starting after CurrentWordIdx, its words in reading order; an empty list
        /// when there is none, and CurrentWordIdx then stays.
        /// </summary>
        public List<Pair> FindForward(string[] findWords, MatchCase matchCase, FindWholeWordsOnly findWholeWordsOnly)
        {
            for (int i = currentWordIdx + 1; i + findWords.Length <= words.Count; i++)
            {
                List<Pair> match = Match(i, findWords, matchCase, findWholeWordsOnly);
                if (match.Count != 0)
                {
                    currentWordIdx = i;
                    return match;
                }
            }
            return new List<Pair>();
        }

        /// <summary>
        /// Last match starting before CurrentWordIdx, its words in reverse order (the last word
        /// first); an empty list when there is none, and CurrentWordIdx then stays.
        /// </summary>
        public List<Pair> FindBackward(string[] findWords, MatchCase matchCase, FindWholeWordsOnly findWholeWordsOnly)
        {
            for (int i = Math.Min(currentWordIdx - 1, words.Count - findWords.Length); i >= 0; i--)
            {
                List<Pair> match = Match(i, findWords, matchCase, findWholeWordsOnly);
                if (match.Count != 0)
                {
                    currentWordIdx = i;
                    match.Reverse();
                    return match;
                }
            }
            return new List<Pair>();
        }

        /// <summary>
        /// The searched words against the page words from wordIdx on. Unless whole words are asked
        /// for, a single searched word may lie anywhere in a page word, and of several the first
        /// may end a page word and the last begin one. Each Pair returned covers only the matched
        /// characters.
        /// </summary>
        private List<Pair> Match(int wordIdx, string[] findWords, MatchCase matchCase, FindWholeWordsOnly findWholeWordsOnly)
        {
            StringComparison comparison = matchCase == MatchCase.Yes ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            List<Pair> match = new List<Pair>();
            for (int j = 0; j < findWords.Length; j++)
            {
                string word = words[wordIdx + j].Word;
                string findWord = findWords[j];
                int position = -1;
                if (findWholeWordsOnly == FindWholeWordsOnly.Yes || (j != 0 && j != findWords.Length - 1))
                {
                    position = string.Equals(word, findWord, comparison) ? 0 : -1;
                }
                else if (findWords.Length == 1)
                {
                    position = word.IndexOf(findWord, comparison);
                }
                else if (j == 0)
                {
                    position = word.EndsWith(findWord, comparison) ? word.Length - findWord.Length : -1;
                }
                else
                {
                    position = word.StartsWith(findWord, comparison) ? 0 : -1;
                }
                if (position < 0)
                {
                    return new List<Pair>();
                }
                match.Add(new Pair(word.Substring(position, findWord.Length), words[wordIdx + j].ChildBlockId, words[wordIdx + j].TextBlockPosition + position));
            }
            return match;
        }
    }
}
