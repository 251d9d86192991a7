using System;

namespace Gemini
{
    // OptionItemItemのエンティティクラス
    public class OptionItemEntity
    {
        // ID
        public long Id;

        // 個数
        public int Quantity;

        // 期限
        public DateTime LimitDate;
    }
}
