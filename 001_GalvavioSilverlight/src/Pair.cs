/*
 * A plain data holder that ties a word to a child block id and a position within a text block.
 */
namespace Galvavio.Silverlight
{
    public class Pair
    {
        private string word;
        public string Word
        {
            get { return this.word; }
            set { this.word = value; }
        }
        private int childBlockId;
        public int ChildBlockId
        {
            get { return this.childBlockId; }
            set { this.childBlockId = value; }
        }
        private int textBlockPosition;
        public int TextBlockPosition
        {
            get { return this.textBlockPosition; }
            set { this.textBlockPosition = value; }
        }
        /// <summary>
        /// The empty constructor sets both numbers to -1 and the word to an empty string.
        /// </summary>
        public Pair()
        {
            this.word = string.Empty;
            this.childBlockId = -1;
            this.textBlockPosition = -1;
        }
        public Pair(string word, int childBlockId, int textBlockPosition)
        {
            this.word = word;
            this.childBlockId = childBlockId;
            this.textBlockPosition = textBlockPosition;
        }
    }
}
