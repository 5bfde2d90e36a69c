/*
 * Offsets glyph quad vertices vertically along a sine wave over animation time, either for text
 * inside wave markup tags or for every character. When a wave tag is parsed, a markup info object
 * captures its optional strength, frequency and speed attributes, and ProcessCharacter bends each
 * quad inside that markup. In Everything mode, PostProcessCharacter applies the serialized
 * defaults to each character. A flag, cleared in OnPreParse and set when a tag is found, tells
 * IsAnimated whether animation is needed.
 */
using UnityEngine;

public class RichTextModifierWave : RichTextModifier
{
    public enum ApplyTo
    {
        Markup,
        Everything
    }
    [Tooltip("Use the <wave [strength, frequency, speed]></wave> Markup tags, or apply it to everything.")]
    [SerializeField]
    ApplyTo m_ApplyTo = ApplyTo.Markup;
    [SerializeField]
    bool m_PreviewInEditor = false;
    
    /// <summary>
    /// True only if a wave tag was seen since the last OnPreParse.
    /// </summary>
    bool m_HasWaveTag = false;

    [Header("Default settings")]
    [SerializeField]
    float m_Strength = 5.0f;
    [SerializeField]
    float m_Frequency = 1.0f;
    [SerializeField]
    float m_Speed = 1.0f;

    public override bool IsAnimated
    {
        // If it's always used, or custom markup was found this frame
        get { return m_ApplyTo == ApplyTo.Everything || m_HasWaveTag; }
    }


    public override bool CanAnimateInEditor
    {
        get { return m_PreviewInEditor; }
    }


    public override void OnPreParse()
    {
        base.OnPreParse();
        // Clean up for next frame
        m_HasWaveTag = false;
    }


    class RichTextMarkupWaveInfo : RichTextMarkupInfo
    {
        /// <summary>
        /// Null when the tag omits that attribute, so the getter falls back to the modifier's
        /// current serialized default.
        /// </summary>
        private float? m_Strength;
        private float? m_Frequency;
        private float? m_Speed;
        private RichTextModifierWave m_WaveModifier;

        public RichTextMarkupWaveInfo(RichTextModifierWave modifier, RichTextParser.Tag tag) : base(modifier, tag)
        {
            m_Strength = tag.TryGetAttribute<float>("strength");
            m_Frequency = tag.TryGetAttribute<float>("frequency");
            m_Speed = tag.TryGetAttribute<float>("speed");
            m_WaveModifier = modifier;
        }


        public float Strength {
            get { return m_Strength.HasValue ? m_Strength.Value : m_WaveModifier.m_Strength; }
        }

        public float Frequency
        {
            get { return m_Frequency.HasValue ? m_Frequency.Value : m_WaveModifier.m_Frequency; }
        }

        public float Speed
        {
            get { return m_Speed.HasValue ? m_Speed.Value : m_WaveModifier.m_Speed; }
        }
    }


    public override bool TryProcessMarkupTag(RichTextParser.Tag tag)
    {
        // Returning false leaves the tag for other modifiers to handle.
        if (tag.Name != "wave")
        {
            return false;
        }


        m_HasWaveTag = true;

        var markupinfo = new RichTextMarkupWaveInfo(this, tag);
        RichTextComponent.PushMarkupInfo(markupinfo);


        return true;
    }


    public override ProcessCharacterResult ProcessCharacter(int characterIndex, RichTextMarkupInfo info, UIVertex[] uiQuad)
    {
        var waveinfo = info as RichTextMarkupWaveInfo;

        ApplyWaveToCharacter(uiQuad, waveinfo.Strength, waveinfo.Frequency, waveinfo.Speed);

        return ProcessCharacterResult.AddQuad;
    }


    public override void PostProcessCharacter(int characterIndex, UIVertex[] uiQuad)
    {
        if (m_ApplyTo == ApplyTo.Everything)
        {
            ApplyWaveToCharacter(uiQuad, m_Strength, m_Frequency, m_Speed);
        }
    }


    void ApplyWaveToCharacter(UIVertex[] uiQuad, float strength, float frequency, float speed)
    {
        // While paused, vertices keep their unmodified positions.
        if (IsPaused)
        {
            return;
        }

        // The phase mixes time with each vertex's x. With frequency 1 the wave repeats every 1000
        // units of x. Strength is the peak y offset, so 5 moves vertices up to 5 units either way.
        for (int i = 0; i < 4; ++i)
        {
            // Wobble the whole quad regardless of the position in the quad.
            uiQuad[i].position.y += Mathf.Sin(AnimationTime * speed + uiQuad[i].position.x * (frequency * 0.001f) * Mathf.PI * -2) * strength;
        }
    }
}
