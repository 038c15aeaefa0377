/*
 * Shows floating HUD labels on uGUI Text objects. Add creates or merges an entry, and Update
 * animates each entry's rise, fade and scale from three curves, stacks the labels vertically, and
 * deletes those past the curves' end. Labels come from a pool seeded from Texts in Awake. Retired
 * entries keep their label in mUnused and are reused first; if the pool is empty, textPrefab is
 * instantiated. mList stays sorted by movementStart for the stacking pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class HUDTextUGUI : MonoBehaviour
{
    /// <summary>
    /// time is the creation time, stay is the delay before the offset and alpha curves start, and
    /// val is the running number shown, or 0 for plain text.
    /// </summary>
    protected class Entry
    {
        public float time;
			
        public float stay;

        public float offset;

        public float val;

        public Text label;

        public Transform transform;

        public Color color;

        public float movementStart { get { return time + stay; } }
    }

    private readonly List<Text> _available = new List<Text>();

    private readonly List<Text> _inUse = new List<Text>();

    public AnimationCurve offsetCurve = new AnimationCurve(
        new Keyframe(0, 0f),
        new Keyframe(3, 40f));

    /// <summary>
    /// Alpha over seconds since movementStart: opaque until one second in, then faded out by three.
    /// </summary>
    public AnimationCurve alphaCurve = new AnimationCurve(
        new Keyframe(1, 1f),
        new Keyframe(3, 0f)
        );
    /// <summary>
    /// Scale over seconds since creation, not since movementStart, so a label grows to full size
    /// within a quarter second even while it stays.
    /// </summary>
    public AnimationCurve scaleCurve = new AnimationCurve(
        new Keyframe(0, 0f),
        new Keyframe(0.25f, 1f)
        );

    private List<Entry> mList = new List<Entry>();

    private List<Entry> mUnused = new List<Entry>();

    private static int Comparison(Entry a, Entry b)
    {
        if (a.movementStart < b.movementStart) return -1;
        if (a.movementStart > b.movementStart) return 1;
        return 0;
    }

    public List<Text> Texts;

    public GameObject textPrefab;

    int counter = 0;

    /// <summary>
    /// Returns null when the pool is empty, and Create then instantiates textPrefab.
    /// </summary>
    private Text GetText()
    {
       
        Text textMesh = null;
        if (_available.Count > 0)
        {
            textMesh = _available[0];

            _inUse.Add(textMesh);
            _available.RemoveAt(0);
        }
        else
        {
            Debug.LogError("There is no available object");
            return null;
        }
        return textMesh;
    }

    public virtual void Release(Text entity)
    {
        _available.Add(entity);
        _inUse.Remove(entity);
    }


    public bool isVisible { get { return mList.Count != 0; } }

    /// <summary>
    /// Delete returned this label to _available, so it is taken back out here; Add sets stay, color
    /// and val afterwards.
    /// </summary>
    private Entry Create()
    {
        if (mUnused.Count > 0)
        {
            var entry1 = mUnused[mUnused.Count - 1];

            mUnused.RemoveAt(mUnused.Count - 1);
            _available.Remove(entry1.label);
            _inUse.Add(entry1.label);
            entry1.time = Time.realtimeSinceStartup;
            entry1.label.enabled = true;
            entry1.offset = 0f;
            mList.Add(entry1);
            return entry1;
        }

        var ent = new Entry();
        ent.time = Time.realtimeSinceStartup;
        var text = GetText();
        if (text == null)
        {
            var go = Instantiate(textPrefab);
            text = go.GetComponent<Text>();
        }
        ent.transform = text.transform;
        ent.transform.parent = _cachedTr;
        ent.transform.localPosition = Vector3.zero;
        ent.label = text;
        ent.label.name = counter.ToString();
        ent.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
        mList.Add(ent);
        counter++;
        return ent;
    }

    
    /// <summary>
    /// Update calls this while walking mList backwards, so removing the current entry skips no
    /// other entry.
    /// </summary>
    private void Delete(Entry ent)
    {
        mList.Remove(ent);
        Release(ent.label);
        mUnused.Add(ent);
        ent.label.enabled = false;
    }

    /// <summary>
    /// A float or int is shown rounded and signed and can merge into a recent entry, while any
    /// other object is shown with ToString and never merges.
    /// </summary>
    public void Add(object obj, Color c, float stayDuration)
    {
        if (!enabled) return;
        var time = Time.realtimeSinceStartup;

        bool isText = false;
        float val = 0;

        if (obj is float)
        {
            isText = true;
            val = (float)obj;
        }
        else if (obj is int)
        {
            isText = true;
            val = (int)obj;
        }

        if (isText)
        {
            if (val == 0f) return;

            // Looks for an entry under one second old whose value has the same sign. For example,
            // +5 and then +3 within a second turn the first label into +8, and no new entry is
            // made.
            for (var i = mList.Count; i > 0; )
            {
                var ent = mList[--i];
                if (ent.time + 1f < time) continue;

                if (ent.val != 0f)
                {
                    if (ent.val < 0f && val < 0f)
                    {
                        ent.val += val;
                        ent.label.text = Mathf.RoundToInt(ent.val).ToString();
                        return;
                    }
                    else if (ent.val > 0f && val > 0f)
                    {
                        ent.val += val;
                        ent.label.text = "+" + Mathf.RoundToInt(ent.val);
                        return;
                    }
                }
            }
        }

        var entry = Create();
        entry.stay = stayDuration;
        entry.color = c;
        // The stored color keeps its alpha, but the label starts transparent until Update applies
        // the alpha curve.
        c.a = 0f;
        entry.label.color = c;
        entry.val = val;

        if (isText)
        {
            entry.label.text = (val < 0f) ? Mathf.RoundToInt(entry.val).ToString() : ("+" + Mathf.RoundToInt(entry.val));
        }
        else
        {
            entry.label.text = obj.ToString();
        }

        mList.Sort(Comparison);
    }

    /// <summary>
    /// Entries whose label object has been destroyed are dropped from mList.
    /// </summary>
    void OnDisable()
    {
        for (var i = mList.Count; i > 0; )
        {
            var entry = mList[--i];
            if (entry.label != null) entry.label.enabled = false;
            else mList.RemoveAt(i);
        }
    }

    Transform _cachedTr;
    float _totalEnd;

    /// <summary>
    /// _totalEnd is the latest last-key time of the three curves, 3 by default, so an entry is
    /// deleted stay + 3 seconds after creation. Each curve needs at least one key.
    /// </summary>
    void Awake()
    {
        _cachedTr = transform;
        _available.AddRange(Texts);
        Debug.LogError("_available.Count = " + _available.Count);
        var offsetKeys = offsetCurve.keys;
        var alphaKeys = alphaCurve.keys;
        var scaleKeys = scaleCurve.keys;
        var offsetEnd = offsetKeys[offsetKeys.Length - 1].time;
        var alphaEnd = alphaKeys[alphaKeys.Length - 1].time;
        var scaleEnd = scaleKeys[scaleKeys.Length - 1].time;
        _totalEnd = Mathf.Max(scaleEnd, Mathf.Max(offsetEnd, alphaEnd));
    }

    float _time;
    float _currentTime;
    float _scale;
    HUDTextUGUI.Entry _tempEntry;
    void Update()
    {
        _time = RealTime.time;

        for (var i = mList.Count; i > 0;)
        {
            _tempEntry = mList[--i];
            _currentTime = _time - _tempEntry.movementStart;

            _tempEntry.offset = offsetCurve.Evaluate(_currentTime);
            _tempEntry.color.a = alphaCurve.Evaluate(_currentTime);
            _tempEntry.label.color = _tempEntry.color;
            _scale = scaleCurve.Evaluate(_time - _tempEntry.time);
            if (_scale < 0.001f) _scale = 0.001f;
            _tempEntry.transform.localScale = Vector3.one * _scale;


            if (_currentTime > _totalEnd) Delete(_tempEntry);
            else _tempEntry.label.enabled = true;
        }

        // Each label sits at its own offset or one scaled line above the previous label, whichever
        // is higher. For example, with font size 30, scale 1 and offsets 0 then 10, the labels go
        // to y 0 and then max(30, 10) = 30.
        float offsetY = 0f;
        for (var i = mList.Count; i > 0;)
        {
            _tempEntry = mList[--i];
            offsetY = Mathf.Max(offsetY, _tempEntry.offset);
            _tempEntry.transform.localPosition = new Vector3(0f, offsetY, 0f);
            offsetY += Mathf.Round(_tempEntry.transform.localScale.y * _tempEntry.label.fontSize);
        }
    }
}
