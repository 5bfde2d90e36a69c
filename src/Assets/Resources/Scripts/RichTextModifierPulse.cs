/*
 * Makes text glyphs pulse by scaling each quad's vertices about a center point, with the size
 * taken from a named AnimationCurve evaluated at the looping phase of AnimationTime. In Everything
 * mode PostProcessCharacter scales each quad about its own center, using the default settings. In
 * Markup mode the work is split across steps: pulse tags push per-tag settings, OnPreRebuild
 * empties the lists, ProcessCharacter stores each tagged quad with its settings, and
 * PostProcessAll scales the stored quads together about one shared point.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RichTextModifierPulse : RichTextModifier
{
    public enum ApplyTo
    {
        Markup,
        Everything
    }

    [Tooltip("Use the <pulse [strength, frequency]></pulse> Markup tags, or apply it to everything.")]
    [SerializeField] private ApplyTo m_ApplyTo = ApplyTo.Markup;
    [SerializeField] private bool m_PreviewInEditor = false;

    /// <summary>
    /// Set when a pulse tag is parsed and cleared in OnPreParse, so in Markup mode IsAnimated
    /// follows whether the current text has any pulse tag.
    /// </summary>
    private bool m_hasPulseTag = false;

    [Serializable]
    public struct PulseCurve
    {
        public string name;
        public AnimationCurve curve;

        public PulseCurve(string n, AnimationCurve c)
        {
            name = n;
            curve = c;
        }
    }

    /// <summary>
    /// Curve keys are phases from 0 to 1, and a curve value of 1 adds a tenth of the strength to
    /// the scale. These curves are read into pulseCurves only in OnEnable.
    /// </summary>
    [SerializeField] private PulseCurve[] m_PulseCurves = new PulseCurve[]
    {
        new PulseCurve("default", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0))),
        new PulseCurve("heartbeat", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.16f, 0.9f), new Keyframe(0.24f, 0.5f), new Keyframe(0.32f, 1), new Keyframe(1, 0)))
    };

    [Header("Default settings")]
    [SerializeField] private bool m_ConstantWidth = true;
    [SerializeField] private float m_Strength = 1f;
    [SerializeField] private float m_Frequency = 1f;
    [SerializeField] private string m_Curve = "default";

    /// <summary>
    /// Parallel lists: letterInfos[i] holds the tag settings for letterQuads[i]. They keep
    /// references to the quad arrays, which PostProcessAll then changes in place.
    /// </summary>
    private List<UIVertex[]> letterQuads = new List<UIVertex[]>();
    private List<RichTextMarkupPulseInfo> letterInfos = new List<RichTextMarkupPulseInfo>();

    private Dictionary<string, AnimationCurve> pulseCurves = new Dictionary<string, AnimationCurve>();

    public override bool IsAnimated { get { return m_ApplyTo == ApplyTo.Everything || m_hasPulseTag; } }
    public override bool CanAnimateInEditor { get { return m_PreviewInEditor; } }

    #region Setup

    protected override void OnEnable()
    {
        base.OnEnable();

        pulseCurves.Clear();

        foreach (PulseCurve pulseCurve in m_PulseCurves)
        {
            // If two entries share a name, the later one wins, because the indexer overwrites.
            pulseCurves[pulseCurve.name] = pulseCurve.curve;
        }
    }

    #endregion 

    #region Process

    public override void OnPreParse()
    {
        base.OnPreParse();
        m_hasPulseTag = false;
    }

    public override bool TryProcessMarkupTag(RichTextParser.Tag tag)
    {
        if (tag.Name != "pulse")
        {
            return false;
        }

        m_hasPulseTag = true;

        RichTextMarkupPulseInfo info = new RichTextMarkupPulseInfo(this, tag);
        RichTextComponent.PushMarkupInfo(info);
        return true;
    }

    public override void OnPreRebuild()
    {
        if (m_ApplyTo == ApplyTo.Everything)
            return;

        letterQuads.Clear();
        letterInfos.Clear();
    }

    public override ProcessCharacterResult ProcessCharacter(int characterIndex, RichTextMarkupInfo info, UIVertex[] uiQuad)
    {
        RichTextMarkupPulseInfo pulseInfo = info as RichTextMarkupPulseInfo;

        // Only Markup mode collects quads here; in Everything mode the quad is left for
        // PostProcessCharacter.
        if (m_ApplyTo == ApplyTo.Markup)
        {
            letterQuads.Add(uiQuad);
            letterInfos.Add(pulseInfo);
        }

        return ProcessCharacterResult.AddQuad;
    }

    #endregion

    #region Animate

    public override void PostProcessCharacter(int characterIndex, UIVertex[] uiQuad)
    {
        if (m_ApplyTo == ApplyTo.Everything)
        {
            ApplyPulseToCharacter(uiQuad, m_Strength, m_Frequency, m_Curve, CalculateCenter(uiQuad));
        }
    }

    public override void PostProcessAll(List<UIVertex[]> allQuads)
    {
        if (m_ApplyTo == ApplyTo.Markup && letterQuads.Count > 0)
        {
            // Every collected quad, across all pulse tags, scales about this single point: the
            // midpoint between vertex 0 of the first quad and vertex 2 of the last. The tagged
            // text therefore swells as one block.
            Vector3 bottomMiddle = (letterQuads[0][0].position + letterQuads[letterQuads.Count - 1][2].position) / 2;

            float letterWidth = 1f;

            // Dividing 50 by half the span keeps the edge movement the same whatever the text
            // length. A half-span of 100 gives 0.5, and at curve value 1 and strength 1 the edge
            // moves 100 × 0.1 × 0.5 = 5 units. A half-span of 25 gives 2, and the edge again moves
            // 5.
            if (m_ConstantWidth)
            {
                letterWidth = 50f / (bottomMiddle.x - letterQuads[0][0].position.x);
            }

            for (int i = 0; i < letterQuads.Count; i++)
            {
                RichTextMarkupPulseInfo info = letterInfos[i];
                
                ApplyPulseToCharacter(letterQuads[i], info.Strength * letterWidth, info.Frequency, info.Curve, bottomMiddle);
            }
        }
    }

    Vector3 CalculateCenter(UIVertex[] uiQuad)
    {
        return (uiQuad[0].position + uiQuad[1].position + uiQuad[2].position + uiQuad[3].position) / 4;
    }

    /// <summary>
    /// Does nothing while paused. An unknown curve name falls back to the curve named default, and
    /// if that is missing too the quad is left unchanged.
    /// </summary>
    void ApplyPulseToCharacter(UIVertex[] uiQuad, float strength, float frequency, string curve, Vector3 center)
    {
        if (IsPaused)
            return;

        AnimationCurve pulseCurve = null;

        if (pulseCurves.ContainsKey(curve))
        {
            pulseCurve = pulseCurves[curve];
        }
        else if (pulseCurves.ContainsKey("default"))
        {
            pulseCurve = pulseCurves["default"];
        }

        if (pulseCurve == null)
            return;

        // Frequency 1 and AnimationTime 3.5 give phase 0.5, where the default curve is 1, so
        // strength 1 gives scale 1 + 1/10 × 1 = 1.1. Frequency 2 runs two cycles per unit of time.
        float scale = 1 + pulseCurve.Evaluate(AnimationTime * frequency % 1f) / 10f * strength;

        for (int i = 0; i < 4; i++)
        {
            uiQuad[i].position = center + (uiQuad[i].position - center) * scale;
        }
    }

    #endregion

    #region Private Classes

    /// <summary>
    /// Optional attributes of one pulse tag. A missing value falls back to the modifier's default
    /// when it is read, not when the tag is parsed, so changing the defaults also changes tags that
    /// omit them.
    /// </summary>
    private class RichTextMarkupPulseInfo : RichTextMarkupInfo
    {
        private float? m_Strength;
        private float? m_Frequency;
        private string m_Curve;

        private RichTextModifierPulse m_PulseModifier;

        public float Strength { get { return m_Strength.HasValue ? m_Strength.Value : m_PulseModifier.m_Strength; } }
        public float Frequency { get { return m_Frequency.HasValue ? m_Frequency.Value : m_PulseModifier.m_Frequency; } }
        /// <summary>
        /// A null or empty name counts as no curve given.
        /// </summary>
        public string Curve { get { return m_Curve != null && m_Curve != string.Empty ? m_Curve : m_PulseModifier.m_Curve; } }

        public RichTextMarkupPulseInfo(RichTextModifierPulse modifier, RichTextParser.Tag tag) : base(modifier, tag)
        {
            m_Strength = tag.TryGetAttribute<float>("strength");
            m_Frequency = tag.TryGetAttribute<float>("frequency");
            tag.TryGetAttribute("curve",out m_Curve);

            m_PulseModifier = modifier;
        }
    }

    #endregion
}
