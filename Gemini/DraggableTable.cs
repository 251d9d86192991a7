namespace Gemini
{
    /// <summary>A table whose cells can be dragged and dropped onto; each cell knows its column and row.</summary>
    public class DraggableTable
    {
        /// <summary>A cell of the table.</summary>
        public class Item
        {
            public int column;
            public int row;
        }
    }
}
