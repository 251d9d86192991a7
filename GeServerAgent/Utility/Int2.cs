namespace GeServerAgent.Utility
{
    /// <summary>An integer x/y vector: a cell of a grid map.</summary>
    public struct Int2
    {
        public int x;
        public int y;

        public Int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static Int2 operator +(Int2 a, Int2 b) => new Int2(a.x + b.x, a.y + b.y);

        public override string ToString() => $"({x}, {y})";
    }
}
