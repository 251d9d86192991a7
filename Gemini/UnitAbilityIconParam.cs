/*
 * Pairs a display label with a sprite name for one ability icon; both are set only in the
 * constructor and exposed read-only.
 */
namespace Gemini
{
    /// <summary>
    /// アビリティーアイコンパラメーター
    /// </summary>
    public class UnitAbilityIconParam
    {
        private string _paramLabel = "";
        public string ParamLabel { get { return _paramLabel; } }

        private string _spriteName = "";
        public string SpriteName { get { return _spriteName; } }

        public UnitAbilityIconParam(string label, string spriteName)
        {
            _paramLabel = label;
            _spriteName = spriteName;
        }
    }
}
