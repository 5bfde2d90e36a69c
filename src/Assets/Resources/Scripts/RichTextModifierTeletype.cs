/*
 * Reveals text over time like a typewriter. During a rebuild, OnPreBuildCharacter gives each
 * character a start time from the rate, the punctuation scales and the pause, textspeedscale,
 * totaltime and callback tags, and OnPostRebuild stretches totaltime spans to their requested
 * length. UpdateModifier advances AnimationTime only while typing and not paused, and it resets
 * state once the last character's curve has finished. PostProcessCharacter turns the time since a
 * character's start into progress, drives the enabled curves from it and fires callbacks.
 * OnPreRebuild must run first, because it creates the per-character lists the later steps index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class RichTextModifierTeletype : RichTextModifier
{
    /// <summary>
    /// One-shot callback given to StartTyping. It runs only outside the editor, when typing
    /// finishes, and is then dropped.
    /// </summary>
    public delegate void OnTypingFinishedEvent();

    [SerializeField] private bool m_AutoStart = false;
    [SerializeField] private bool m_PreviewInEditor = false;

    /// <summary>
    /// A character listed in characters has its duration multiplied by scale, and a character in
    /// several sets gets all of their scales multiplied in. At the default 20 per second a letter
    /// takes 0.05 s, a full stop 0.25 s and a space 0.005 s.
    /// </summary>
    [Serializable]
    public struct CharacterScale
    {
        public string name;
        public string characters;
        public float scale;

        public CharacterScale(string n, string c, float s)
        {
            name = n;
            characters = c;
            scale = s;
        }
    }

    [SerializeField] private float m_CharactersPerSecond = 20f;
    [SerializeField] private CharacterScale[] m_characterScales = new CharacterScale[]
    {
        new CharacterScale("Long punctuations", ".!?…", 5.0f),
        new CharacterScale("Short punctuations", ",;:", 2.0f),
        new CharacterScale("Whitespace", " \t\n", 0.1f)
    };

    /// <summary>
    /// Abbreviations whose final character gets no punctuation scaling. They are matched by the
    /// rolling buffer in OnPreBuildCharacter.
    /// </summary>
    [SerializeField] private string[] m_ignoreCharacterScales = new string[]
    {
        "Mr.", "Ms.", "Mrs.", "Dr.", "Jr.", "Prof.", "Hon."
    };

    /// <summary>
    /// Seconds that each character's own curve animation lasts. It is added to m_TotalTime so the
    /// last character can finish.
    /// </summary>
    [SerializeField, FormerlySerializedAs("m_AnimationTime")] private float m_CurveTime = 1.0f;

    [Header("Default settings")]
    [SerializeField] private float m_DefaultPauseTime = 1f;

    /// <summary>
    /// Each curve is evaluated at a character's progress from 0 to 1. Alpha multiplies the vertex
    /// alpha, and the scale curves scale about the quad center.
    /// </summary>
    [SerializeField] private AnimationCurve m_AlphaCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    [SerializeField] private AnimationCurve m_ScaleCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
                    [SerializeField] private AnimationCurve m_ScaleXCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
                    [SerializeField] private AnimationCurve m_ScaleYCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

    //------------------------------------------
    // Animation Settings
    //------------------------------------------

    [Header("Animation Settings")]
    [SerializeField] private bool m_AnimateAlpha;
    /// <summary>
    /// Each flag turns on one Apply method. When several scale flags are on, their effects compound
    /// on the same vertices.
    /// </summary>
    [SerializeField] private bool m_AnimateScale;
    [SerializeField] private bool m_AnimateXScale;
    [SerializeField] private bool m_AnimateYScale;

    //------------------------------------------

    [Serializable]
    public class CallbackEvent : UnityEvent<string> { }

    [Header("Callbacks")]
    [SerializeField] private UnityEvent m_OnFinish;
    [SerializeField] private CallbackEvent m_OnCallback;

    /// <summary>
    /// Sum of character durations during a rebuild. OnPostRebuild replaces it with the total after
    /// totaltime stretching.
    /// </summary>
    private float m_TotalTime;
    private bool m_IsTyping = false;
    private bool m_Paused;
    private bool m_IsSkipping;
    private float m_TimeScale = 1f;
    private string m_ScaleOverrideString = string.Empty;
    private bool m_WasAnimatingInEditor;
    private OnTypingFinishedEvent m_OnTypingFinished;

    /// <summary>
    /// Lists indexed by character index. Totaltime entries are kept only until OnPostRebuild. Each
    /// callback entry is a list because a revisited index appends again.
    /// </summary>
    List<float> m_CharacterStartTimes;
    List<RichTextTotalTimeMarkupInfo> m_CharacterTotalTimeInfos;
    List<List<RichTextCallbackMarkupInfo>> m_CharacterCallbackInfos;

    private class RichTextPauseMarkupInfo : RichTextMarkupInfo
    {
        private float? m_Time;
        private RichTextModifierTeletype m_TeletypeModifier;

        /// <summary>
        /// Without a tag value, Time falls back to m_DefaultPauseTime when it is read.
        /// </summary>
        public float Time { get { return m_Time.HasValue ? m_Time.Value : m_TeletypeModifier.m_DefaultPauseTime; } }

        public RichTextPauseMarkupInfo(RichTextModifierTeletype modifier, RichTextParser.Tag tag)
            : base(modifier, tag)
        {
            m_Time = tag.TryGetAttribute<float>(null);
            m_TeletypeModifier = modifier;
        }
    }

    /// <summary>
    /// Names a callback that fires once per run: OnCalled marks it, and ResetAnimation clears the
    /// mark through Reset.
    /// </summary>
    public class RichTextCallbackMarkupInfo : RichTextMarkupInfo
    {
        private bool m_Called;
        private string m_CallbackName;

        public string CallbackName { get { return m_CallbackName; } }
        public bool HasBeenCalled { get { return m_Called; } }

        public RichTextCallbackMarkupInfo(RichTextModifierTeletype modifier, RichTextParser.Tag tag)
            : base(modifier, tag)
        {
            m_CallbackName = tag.Value;
        }

        public void Reset()
        {
            m_Called = false;
        }

        public void OnCalled()
        {
            m_Called = true;
        }
    }

    private class RichTextTimeScaleMarkupInfo : RichTextMarkupInfo
    {
        private float? m_TimeScale;

        /// <summary>
        /// A missing, zero or negative value becomes 1, so the divisor in OnPreBuildCharacter is
        /// always positive. A value of 2 halves a 0.05 s duration to 0.025 s.
        /// </summary>
        public float TimeScale { get { return (m_TimeScale.HasValue && m_TimeScale.Value > 0) ? m_TimeScale.Value : 1.0f; } }

        public RichTextTimeScaleMarkupInfo(RichTextModifierTeletype modifier, RichTextParser.Tag tag)
        : base(modifier, tag)
        {
            m_TimeScale = tag.TryGetAttribute<float>(null);
        }
    }

    private class RichTextTotalTimeMarkupInfo : RichTextMarkupInfo
    {
        private float? m_TotalTime;

        /// <summary>
        /// These start at the extremes so the first AddCharacter sets both bounds, and later calls
        /// only widen the range.
        /// </summary>
        private int m_FirstCharacter = int.MaxValue;
        private int m_LastCharacter = int.MinValue;

        private RichTextModifierTeletype m_TeletypeModifier;

        public int FirstCharacter { get { return m_FirstCharacter; } }
        public int LastCharacter { get { return m_LastCharacter; } }
        public int NumberCharacters { get { return m_LastCharacter - m_FirstCharacter + 1; } }
        /// <summary>
        /// Without a positive value the span keeps its natural rate: 10 characters at 20 per second
        /// give 0.5 s.
        /// </summary>
        public float TotalTime { get { return (m_TotalTime.HasValue && m_TotalTime.Value > 0) ? m_TotalTime.Value : NumberCharacters / m_TeletypeModifier.m_CharactersPerSecond; } }

        public RichTextTotalTimeMarkupInfo(RichTextModifierTeletype modifier, RichTextParser.Tag tag)
        : base(modifier, tag)
        {
            m_TotalTime = tag.TryGetAttribute<float>(null);
            m_TeletypeModifier = modifier;
        }

        public void AddCharacter(int index)
        {
            m_FirstCharacter = Mathf.Min(m_FirstCharacter, index);
            m_LastCharacter = Mathf.Max(m_LastCharacter, index);
        }
    }

    public float TotalAnimationTime { get { return m_TotalTime + m_CurveTime; } }
    public bool IsFinished { get { return AnimationTime >= TotalAnimationTime; } }
    public bool IsTyping { get { return (InEditor && m_PreviewInEditor) || m_IsTyping; } }

    public override bool IsAnimated { get { return (InEditor && CanAnimateInEditor) || IsTyping; } }
    public override bool CanAnimateInEditor { get { return m_PreviewInEditor || m_WasAnimatingInEditor; } }
    /// <summary>
    /// Fast-forward runs at 20 times the base rate and ignores m_TimeScale, so a base step of 0.016
    /// s becomes 0.32 s.
    /// </summary>
    public override float DeltaTime { get { return m_IsSkipping ? base.DeltaTime * 20f : base.DeltaTime * m_TimeScale; } }

    public void StartTyping()
    {
        StartTyping(null);
    }
    /// <summary>
    /// Restarts from the beginning: ResetAnimation re-arms the callbacks, and any earlier
    /// fast-forward is cancelled.
    /// </summary>
    public void StartTyping(OnTypingFinishedEvent onTypingFinished)
    {
        ResetAnimation();
        m_IsTyping = true;
        m_OnTypingFinished = onTypingFinished;
        m_IsSkipping = false;
    }

    /// <summary>
    /// Pausing only stops AnimationTime from advancing; UpdateModifier still runs its finish check.
    /// </summary>
    public void SetPaused(bool paused)
    {
        m_Paused = paused;
    }

    public void SetTimeScale(float scale)
    {
        m_TimeScale = scale;
    }

    public void FastForward()
    {
        m_IsSkipping = true;
    }

    public override void ResetAnimation()
    {
        base.ResetAnimation();

        // The list is created in OnPreRebuild, so it is null before the first rebuild.
        if (m_CharacterCallbackInfos != null)
        {
            foreach (List<RichTextCallbackMarkupInfo> callbackInfos in m_CharacterCallbackInfos)
            {
                foreach (RichTextCallbackMarkupInfo info in callbackInfos)
                {
                    if (info != null)
                    {
                        info.Reset();
                    }
                }
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (m_AutoStart)
        {
            StartTyping(null);
        }
    }

    public override void UpdateModifier()
    {
        if (IsTyping && !m_Paused)
        {
            base.UpdateModifier();
        }

        // if we're in edit mode and the preview state has changed, update animation state
        if (InEditor && m_PreviewInEditor != m_WasAnimatingInEditor)
        {
            m_WasAnimatingInEditor = m_PreviewInEditor;

            // Turning preview on starts typing and turning it off stops it, and both restart the
            // animation.
            m_IsTyping = m_PreviewInEditor;

            ResetAnimation();
        }

        // if animation has finished, inform everyone and reset state
        if (IsFinished)
        {
            // Clearing m_PreviewInEditor ends an editor preview after one run. Clearing m_IsTyping
            // stops AnimationTime from advancing.
            m_TimeScale = 1.0f;
            m_PreviewInEditor = false;
            m_WasAnimatingInEditor = false;
            m_IsTyping = false;
            m_IsSkipping = false;

            if (InEditor)
            {
                ResetAnimation();
            }

            // Cleared after the call so the caller's callback runs only once.
            if (m_OnTypingFinished != null && !InEditor)
            {
                m_OnTypingFinished();
                m_OnTypingFinished = null;
            }

            m_OnFinish.Invoke();
        }
    }
	
    #region Process

	public override void OnPreRebuild()
    {
        m_TotalTime = 0;
        m_CharacterStartTimes = new List<float>();
        m_CharacterTotalTimeInfos = new List<RichTextTotalTimeMarkupInfo>();
        m_CharacterCallbackInfos = new List<List<RichTextCallbackMarkupInfo>>();
    }

    /// <summary>
    /// totaltime and textspeedscale push info that applies to the characters inside them. pause and
    /// callback are handled only as empty tags and append a size 1 quad, which gives a character to
    /// carry the pause time or the callback.
    /// </summary>
    public override bool TryProcessMarkupTag(RichTextParser.Tag tag)
    {
        if (tag.Name == "totaltime")
        {
            RichTextTotalTimeMarkupInfo info = new RichTextTotalTimeMarkupInfo(this, tag);

            RichTextComponent.PushMarkupInfo(info);
            return true;
        }
        else if (tag.Name == "textspeedscale")
        {
            RichTextTimeScaleMarkupInfo info = new RichTextTimeScaleMarkupInfo(this, tag);

            RichTextComponent.PushMarkupInfo(info);
            return true;
        }
        else if (tag.Name == "pause" && tag.Empty)
        {
            RichTextPauseMarkupInfo info = new RichTextPauseMarkupInfo(this, tag);

            RichTextComponent.PushMarkupInfo(info);

            RichTextComponent.AppendProcessedText("<quad size=1/>");

            return true;
        }
        else if (tag.Name == "callback" && tag.Empty)
        {
            RichTextCallbackMarkupInfo info = new RichTextCallbackMarkupInfo(this, tag);
            RichTextComponent.PushMarkupInfo(info);
            
            RichTextComponent.AppendProcessedText("<quad size=1/>");

            return true;
        }
        else
        {
            return false;
        }
    }

    public override ProcessCharacterResult OnPreBuildCharacter(int characterIndex, char character, bool shouldAdd, RichTextComponent.TextStateInfo stateInfo)
    {
        // The base duration is one character at the set rate. A pause tag replaces it and a time
        // scale then divides it, so a 1 s pause inside scale 2 lasts 0.5 s.
        float duration = 1.0f / m_CharactersPerSecond;

        RichTextPauseMarkupInfo pauseInfo = stateInfo != null ? stateInfo.FindMarkupInfo<RichTextPauseMarkupInfo>() : null;

        if (pauseInfo != null)
        {
            duration = pauseInfo.Time;
        }

        RichTextTimeScaleMarkupInfo timeScaleInfo = stateInfo != null ? stateInfo.FindMarkupInfo<RichTextTimeScaleMarkupInfo>() : null;

        if (timeScaleInfo != null)
        {
            duration /= timeScaleInfo.TimeScale;
        }

        RichTextTotalTimeMarkupInfo totalTimeInfo = stateInfo != null ? stateInfo.FindMarkupInfo<RichTextTotalTimeMarkupInfo>() : null;

        if (totalTimeInfo != null && shouldAdd)
        {
            totalTimeInfo.AddCharacter(characterIndex);
        }

        RichTextCallbackMarkupInfo callbackInfo = stateInfo != null ? stateInfo.FindMarkupInfo<RichTextCallbackMarkupInfo>() : null;

        bool ignore = false;
        bool partialIgnore = false;

        // Punctuation and abbreviation handling runs only when none of the four tags is active on
        // this character.
        if (pauseInfo == null && timeScaleInfo == null && totalTimeInfo == null && callbackInfo == null)
        {
            // The buffer grows while it matches the start of an abbreviation and otherwise
            // restarts at the current character. For Dr. after a space: D makes " D", which
            // matches nothing, so the buffer becomes D. Then r makes Dr, a prefix, and the full
            // stop makes Dr., an exact match, so the full stop gets no scaling. No word boundary
            // is checked, so xDr. matches too.
            m_ScaleOverrideString += character;

            foreach (string s in m_ignoreCharacterScales)
            {
                if (m_ScaleOverrideString == s)
                {
                    ignore = true;
                }
                else if (s.Length > m_ScaleOverrideString.Length &&
                            m_ScaleOverrideString == s.Substring(0, m_ScaleOverrideString.Length))
                {
                    partialIgnore = true;
                }
            }

            if (!partialIgnore && !ignore)
            {
                m_ScaleOverrideString = character.ToString();
            }

            if (!ignore)
            {    
                for (int i = 0; i < m_characterScales.Length; i++)
                {
                    if (m_characterScales[i].characters.Contains(character.ToString()))
                    {
                        duration *= m_characterScales[i].scale;
                    }
                }
            }
        }

        // A new index is appended, so new indices must arrive in order with no gaps. A revisited
        // index overwrites its start time and totaltime info but appends to its callback list.
        if (characterIndex >= m_CharacterStartTimes.Count)
        {
            m_CharacterStartTimes.Add(m_TotalTime);
            m_CharacterTotalTimeInfos.Add(totalTimeInfo);
            m_CharacterCallbackInfos.Add(new List<RichTextCallbackMarkupInfo>());
        }
        else
        {
            m_CharacterStartTimes[characterIndex] = m_TotalTime;
            m_CharacterTotalTimeInfos[characterIndex] = totalTimeInfo;
        }

        if (callbackInfo != null)
        {
            m_CharacterCallbackInfos[characterIndex].Add(callbackInfo);
        }

        // Characters that are not added still get a start time but use no time.
        if (shouldAdd)
        {
            m_TotalTime += duration;
        }

        // Only pause and callback placeholders keep their quad; every other character returns
        // Ignore.
        return pauseInfo == null && callbackInfo == null ? ProcessCharacterResult.Ignore : ProcessCharacterResult.AddQuad;
    }

    /// <summary>
    /// Turns durations into final start times. Each character's interval is the next start minus
    /// its own start, or m_TotalTime minus its start for the last character. Inside a totaltime
    /// span the interval is multiplied by the requested length over the natural span length, and
    /// the start times are rebuilt as running sums. For example, four 0.05 s characters in a 1 s
    /// totaltime span have a natural span of 0.2 s, so the scale is 5 and each takes 0.25 s.
    /// </summary>
    public override void OnPostRebuild()
    {
        float totalTime = 0.0f;
        // The unscaled times are copied because the span's first start may already be overwritten
        // when later characters in the span read it.
        List<float> originalStartTimes = new List<float>(m_CharacterStartTimes);

        for (int characterIndex = 0; characterIndex < m_CharacterStartTimes.Count; characterIndex++)
        {
            float startTime = m_CharacterStartTimes[characterIndex];
            float endTime = m_TotalTime;

            if (characterIndex < m_CharacterStartTimes.Count - 1)
            {
                endTime = m_CharacterStartTimes[characterIndex + 1];
            }

            float scale = 1.0f;

            RichTextTotalTimeMarkupInfo totalTimeInfo = m_CharacterTotalTimeInfos[characterIndex];

            if (totalTimeInfo != null)
            {
                float tagStartTime = originalStartTimes[totalTimeInfo.FirstCharacter];
                float tagEndTime = totalTimeInfo.LastCharacter + 1 < originalStartTimes.Count ? originalStartTimes[totalTimeInfo.LastCharacter + 1] : m_TotalTime;

                float currentTagTime = tagEndTime - tagStartTime;
                float desiredTagTime = totalTimeInfo.TotalTime;

                scale = desiredTagTime / currentTagTime;
            }

            m_CharacterStartTimes[characterIndex] = totalTime;

            totalTime += (endTime - startTime) * scale;
        }

        m_TotalTime = totalTime;
        m_CharacterTotalTimeInfos.Clear();
    }

    #endregion 

    #region Animate

    public override void PostProcessCharacter(int characterIndex, UIVertex[] uiQuad)
    {
        float delta = 1f;

        // In the editor without preview, delta stays 1 and the text shows in full. Otherwise delta
        // is the time since the character's start over m_CurveTime: a start of 1.0, a curve time
        // of 0.5 and AnimationTime 1.25 give 0.5.
        if(!InEditor || m_PreviewInEditor)
        {
            delta = Mathf.Clamp01((AnimationTime - m_CharacterStartTimes[characterIndex]) / m_CurveTime);

            foreach (RichTextCallbackMarkupInfo info in m_CharacterCallbackInfos[characterIndex])
            {
                // A callback fires once, on the first update after AnimationTime passes the
                // character's start.
                if (delta > 0 && info != null && !info.HasBeenCalled)
                {
                    info.OnCalled();
                    m_OnCallback.Invoke(info.CallbackName);
                }
            }
        }
        
        Vector3 center = CalculateCenter(uiQuad);

        if (m_AnimateAlpha)
        {
            ApplyAlpha(delta, uiQuad);
        }

        if (m_AnimateScale)
        {
            ApplyScale(delta, center, uiQuad);
        }

        if (m_AnimateXScale)
        {
            ApplyXScale(delta, center, uiQuad);
        }

        if (m_AnimateYScale)
        {
            ApplyYScale(delta, center, uiQuad);
        }
    }

    Vector3 CalculateCenter(UIVertex[] uiQuad)
    {
        return (uiQuad[0].position + uiQuad[1].position + uiQuad[2].position + uiQuad[3].position) / 4;
    }

    void ApplyAlpha(float delta, UIVertex[] uiQuad)
    {
        float factor = m_AlphaCurve.Evaluate(delta);

        for (int i = 0; i < 4; i++)
        {
            // Multiplies the existing alpha. The byte cast truncates, so 255 at factor 0.5 becomes
            // 127.
            uiQuad[i].color.a = (byte)((factor * (uiQuad[i].color.a / 255f)) * 255);
        }
    }

    /// <summary>
    /// Scales the whole quad about its center; the X and Y variants below change one axis only.
    /// </summary>
    void ApplyScale(float delta, Vector3 center, UIVertex[] uiQuad)
    {
        float scale = m_ScaleCurve.Evaluate(delta);
        
        for (int i = 0; i < 4; i++)
        {
            uiQuad[i].position = center + (uiQuad[i].position - center) * scale;
        }
    }
            void ApplyXScale(float delta, Vector3 center, UIVertex[] uiQuad)
            {
                float scale = m_ScaleXCurve.Evaluate(delta);
        
                for (int i = 0; i < 4; i++)
                {
                    uiQuad[i].position.x = center.x + (uiQuad[i].position.x - center.x) * scale;
                }
            }
                void ApplyYScale(float delta, Vector3 center, UIVertex[] uiQuad)
                {
                    float scale = m_ScaleYCurve.Evaluate(delta);
            
                    for (int i = 0; i < 4; i++)
                    {
                        uiQuad[i].position.y = center.y + (uiQuad[i].position.y - center.y) * scale;
                    }
                }
    #endregion
}
