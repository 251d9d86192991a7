/*
 * Maps emote enum values to animation names for faces, one-shot gestures, loops and head moves,
 * using the enum's integer value as an index into a string array. Array order must match the enum
 * numbering exactly. A value past the end throws IndexOutOfRangeException, and a shifted order
 * silently returns the wrong name. The home slot 3 method returns RandomUtil.Pick over its own
 * list.
 */
using GeServerAgent.Model.Entity.Define;

namespace Gemini.Config
{
    public static class EmoteAnimationConfig
    {
        private static string[] faceAnims = new string[] {
            "平常",
            "喜ぶ00",
            "喜ぶ01",
            "喜ぶ02",
            "怒る00",
            "怒る01",
            "怒る02",
            "哀しい00",
            "哀しい01",
            "哀しい02",
            "楽しい00",
            "楽しい01",
            "楽しい02",
            "頬染め00",
            "頬染め01",
            "頬染め02",
            "驚き00",
            "驚き01",
            "驚き02",
            "困る00",
            "困る01",
            "困る02",
        };

        private static string[] anims = new string[] {
            "ためいき",
            "がっかり",
            "笑い",
            "疑問",
            "にっこり",
            "にっこり2",
            "びっくり",
            "びっくり2",
            "ぷんぷん",
            "ひく",
            "ぶりっこ",
            "はじらい",
            "わなわな",
            "戸惑い",
            "悩み",
            "照れ",
        };

        private static string[] loopAnims = new string[] {
            "待機00",
            "待機01",
            "待機02",
            "走行",
            "歩行",
        };

        /// <summary>
        /// Index 0 holds an empty name, so the move value equal to 0 maps to no animation.
        /// </summary>
        private static string[] moveAnims = new string[] {
            "",
            "うん",
            "うんうん",
            "いやいや",
            "ok",
            "右向き",
            "左向き",
            "仰ぎ",
            "うつむき",
        };

        private static string[] HomeEmoteAnimationNameSlot3 = new string[]
        {
            "待機00"
        };

        public static string GetLabel(EmoteFaceType t)
        {
            // The cast is used as an index with no check, so a negative value also throws.
            return faceAnims[(int)t];
        }

        public static string GetLabel(EmoteAnimType t)
        {
            return anims[(int)t];
        }

        public static string GetLabel(EmoteLoopType t)
        {
            return loopAnims[(int)t];
        }

        public static string GetLabel(EmoteMoveType t)
        {
            return moveAnims[(int)t];
        }

        public static string GetHomeEmoteAnimationNameSlot3()
        {
            return RandomUtil.Pick<string>(HomeEmoteAnimationNameSlot3);
        }
    }
}
