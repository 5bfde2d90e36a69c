/*
 * Jitters glyph quads by moving each one by a random offset, either inside shake tags through
 * ProcessCharacter or for all text through PostProcessCharacter. The offsets come from a private
 * random sequence. UpdateModifier reseeds it after each m_Delay of accumulated time and rewinds it
 * to the same start on every update, so characters hold one pose until the next reseed. The global
 * UnityEngine.Random state is saved and restored around each use.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class RichTextModifierShake : RichTextModifier
{
    public enum ApplyTo
    {
        Markup,
        Everything
    }

    [Tooltip("Use the <shake [strength, delay]></shake> Markup tags, or apply it to everything.")]
    [SerializeField] private ApplyTo m_ApplyTo = ApplyTo.Markup;
    [SerializeField] private bool m_PreviewInEditor = false;

    private bool m_HasShakeTag = false;

    [Header("Default settings")]
    [SerializeField] private float m_Strength = 5f;
    [SerializeField] private float m_Delay = 0.2f;

    /// <summary>
    /// m_BaseRandomState is where the sequence starts after the last reseed. m_ProcessRandomState
    /// is the current position, advanced by each GetOffset call.
    /// </summary>
    private Random.State m_BaseRandomState;
    private Random.State m_ProcessRandomState;
    private float m_DelayTimer;

    public override bool IsAnimated { get { return m_ApplyTo == ApplyTo.Everything || m_HasShakeTag; } }
    public override bool CanAnimateInEditor { get { return m_PreviewInEditor; } }

    #region Animate

    public override void UpdateModifier()
    {
        base.UpdateModifier();
        m_DelayTimer += DeltaTime;
        UpdateRandom();
    }

    #endregion

    #region Process

    public override void OnPreParse()
    {
        base.OnPreParse();
        m_HasShakeTag = false;
    }

    public override bool TryProcessMarkupTag(RichTextParser.Tag tag)
    {
        if (tag.Name != "shake")
        {
            return false;
        }

        m_HasShakeTag = true;

        RichTextMarkupShakeInfo info = new RichTextMarkupShakeInfo(this, tag);
        RichTextComponent.PushMarkupInfo(info);
        return true;
    }

    public override ProcessCharacterResult ProcessCharacter(int characterIndex, RichTextMarkupInfo info, UIVertex[] uiQuad)
    {
        RichTextMarkupShakeInfo shakeInfo = info as RichTextMarkupShakeInfo;

        ApplyShakeToCharacter(uiQuad, shakeInfo.Strength);

        return ProcessCharacterResult.AddQuad;
    }

    public override void PostProcessCharacter(int characterIndex, UIVertex[] uiQuad)
    {
        if (m_ApplyTo == ApplyTo.Everything)
        {
            ApplyShakeToCharacter(uiQuad, m_Strength);
        }
    }

    /// <summary>
    /// The same offset on all four vertices moves the glyph without distorting it. While paused
    /// nothing is drawn, so the sequence does not advance.
    /// </summary>
    void ApplyShakeToCharacter(UIVertex[] uiQuad, float strength)
    {
        if (IsPaused)
            return;

        Vector3 offset = GetOffset(strength);

        for (int i = 0; i < 4; i++)
        {
            uiQuad[i].position += offset;
        }
    }

    void UpdateRandom()
    {
        // The comparison is strict, so with m_Delay 0.2 at 60 frames per second a reseed happens
        // about every 12 to 13 frames. Casting the tick count to int keeps its low 32 bits as the
        // seed.
        if (m_DelayTimer > m_Delay)
        {
            Random.State origRandomState = Random.state;

            Random.InitState((int)DateTime.Now.Ticks);
            m_BaseRandomState = Random.state;

            Random.state = origRandomState;

            m_DelayTimer = 0f;
        }

        // Rewinding on each update makes the n-th offset drawn this frame equal the n-th offset of
        // the previous frame, as long as characters are processed in the same order.
        m_ProcessRandomState = m_BaseRandomState;
    }

    /// <summary>
    /// Each call draws two values in [-strength, strength], one for x and one for y, and advances
    /// the sequence, so consecutive characters get different offsets. z stays 0.
    /// </summary>
    Vector3 GetOffset(float strength)
    {
        Random.State origRandomState = Random.state;

        Random.state = m_ProcessRandomState;

        Vector3 offset = new Vector3(UnityEngine.Random.Range(-strength, strength), UnityEngine.Random.Range(-strength, strength), 0);

        m_ProcessRandomState = Random.state;

        Random.state = origRandomState;

        return offset;
    }

    #endregion

    #region Private Classes

    private class RichTextMarkupShakeInfo : RichTextMarkupInfo
    {
        private float? m_Strength;

        private RichTextModifierShake m_ShakeModifier;

        /// <summary>
        /// Only strength comes from the tag. A missing value falls back to m_Strength when it is
        /// read.
        /// </summary>
        public float Strength { get { return m_Strength.HasValue ? m_Strength.Value : m_ShakeModifier.m_Strength; } }

        public RichTextMarkupShakeInfo(RichTextModifierShake modifier, RichTextParser.Tag tag) : base(modifier, tag)
        {
            m_Strength = tag.TryGetAttribute<float>("strength");

            m_ShakeModifier = modifier;
        }
    }
    #endregion
}
