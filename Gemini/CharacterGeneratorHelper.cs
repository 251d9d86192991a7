/*
 * Maps each character-generator part kind to its asset bundle key and, for the accessory kinds, to
 * the JSON file that lists them. Both are extension methods on the enum, so callers write
 * type.Key() or type.JsonFileName().
 */
namespace Gemini
{
  using System.Linq;
  using UnityEngine;

  // キャラ生成に必要な素材関連のAssetBundle
  // 新素材の追加に対応するため、対象名に依存しないべき

  public enum CharacterGeneratorPartsType
  {
    head,
    body,
    hair,
    eye,

    // from single json file
    coat,
    glass,
    pierce,
    scarf,
    weapon,
  }

  public static class CharacterGeneratorParts
  {
    public static string Key(this CharacterGeneratorPartsType type)
    {
      // The key comes from the asset bundle settings, not from the enum value's own text.
      return Settings.AssetBundle.GetCharacterGeneratorPartsKeyName(type);
    }

    public static string JsonFileName(this CharacterGeneratorPartsType type)
    {
      switch (type) {
        case CharacterGeneratorPartsType.coat:
          return CharacterGenerationDefinedConst.JsonFilePartsCoat;
        case CharacterGeneratorPartsType.glass:
          return CharacterGenerationDefinedConst.JsonFilePartsGlass;
        case CharacterGeneratorPartsType.pierce:
          return CharacterGenerationDefinedConst.JsonFilePartsPierce;
        case CharacterGeneratorPartsType.scarf:
          return CharacterGenerationDefinedConst.JsonFilePartsScarf;
        case CharacterGeneratorPartsType.weapon:
          return CharacterGenerationDefinedConst.JsonFilePartsWeapon;
        // head, body, hair and eye land here, as would any undefined value, so an empty string
        // marks a kind with no JSON file.
        default:
          return string.Empty;
      }
    }
  }
}
