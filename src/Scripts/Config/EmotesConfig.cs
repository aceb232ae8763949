/*
 * Static helpers map each emote to a sound name and a sprite; the component itself holds no
 * instance state.
 */
using UnityEngine;

public class EmotesConfig : MonoBehaviour {
	public enum EMOTE {
		PILLZ,
		KATE_YEAH,
		KATE_PEACE,
		KATE_LOVE,
		KATE_WHAT,
		KATE_ANGRY,
		KATE_SAD,
		KATE_BOSS,
		PUKE,
		COOL,
		ANGRY,
		SAD,
		LOVE,
		YEAH,
		TAUNT,
		SWEAT,
		SURPRISED,
		SLEEP,
		ADDER_WHAT,
		DIANZI_COOL,
		GLOBUMM_YEAH,
		KRHULL_SCARED,
		MAJESTIC_HEHE,
		PULP_DAB,
		SHERAF_DISGUSTED,
		TYRES_PEACE,
		LEVEL
	};

	/// <summary>
	/// PILLZ has no sound name. The six listed character emotes get a trailing "_*", and every
	/// other value uses its enum name, e.g. KATE_YEAH gives "Emote_KATE_YEAH".
	/// </summary>
	public static string GetEmoteSFXName(EmotesConfig.EMOTE e) {
		switch (e) {
			case EMOTE.PILLZ: return "";
				case EMOTE.ADDER_WHAT: return "Emote_ADDER_WHAT_*";
				case EMOTE.DIANZI_COOL: return "Emote_DIANZI_COOL_*";
				case EMOTE.MAJESTIC_HEHE: return "Emote_MAJESTIC_HEHE_*";
				case EMOTE.PULP_DAB: return "Emote_PULP_DAB_*";
				case EMOTE.SHERAF_DISGUSTED: return "Emote_SHERAF_DISGUSTED_*";
				case EMOTE.TYRES_PEACE: return "Emote_TYRES_PEACE_*";
				default: return "Emote_" + System.Enum.GetName(typeof(EmotesConfig.EMOTE), e);
		}
	}

	public static Sprite GetEmoteSprite(EmotesConfig.EMOTE e) {
		// The path uses the enum's ordinal, so KATE_YEAH loads "Emotes/1"; inserting or reordering
		// members shifts which sprite loads.
		return Resources.Load<Sprite>("Emotes/" + ((int)e).ToString());
	}
}
