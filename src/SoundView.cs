/*
 * Plays fight sound effects from tables, loaded from XML, that map each fight action to clips for
 * its start, its hits and its blocked hits. LoadMappingsFromXML fills static tables that every
 * instance shares. Update runs each frame once model is set, catching actions that start and hits
 * that land exactly at the current Time.time. For each event, all clips marked NonRandom play and
 * one of the other clips is picked at random. Clips with a positive offset wait in a pending list
 * until their time has passed. The on/off preference is stored in PlayerPrefs under "sound".
 */
using UnityEngine;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System;

public class SoundView
{
    
    /// <summary>
    /// While in the mapping tables, When is a delay in seconds; once queued as pending, it is an
    /// absolute Time.time.
    /// </summary>
    private struct Clip
    {
        public AudioClip AudioClip;
        public float When;
        public bool nonRandom;
    }

    private Model _model;

    public Model model
    {
        get { return _model; }
        set { _model = value; }
    }

    private List<Clip> PendingSounds;

    private AudioSource preferredSource;

    public SoundView(AudioSource source)
    {
        PendingSounds = new List<Clip>();
        preferredSource = source;
    }
    /// <summary>
    /// Static, so loaded mappings are shared by all instances; a later load replaces an action's
    /// lists only when it reads a matching Action element.
    /// </summary>
    private static Dictionary<FightAction, List<Clip>> ClipMappingsOnHit = new Dictionary<FightAction, List<Clip>>();
    private static Dictionary<FightAction, List<Clip>> ClipMappingsOnBlocked = new Dictionary<FightAction, List<Clip>>();
    private static Dictionary<FightAction, List<Clip>> ClipMappingsOnStart = new Dictionary<FightAction, List<Clip>>();

    /// <summary>
    /// Read lazily from PlayerPrefs, defaulting to on when nothing was saved; the setter saves
    /// immediately.
    /// </summary>
    private static bool? _soundOn;
    public static bool soundOn 
    {        
        get 
        { 
            if (!_soundOn.HasValue)
            {
                _soundOn = PlayerPrefs.GetInt("sound",1) == 1;
            }
            return _soundOn.Value;
        }
        
        set
        {
            _soundOn = value;
            PlayerPrefs.SetInt("sound", value ? 1 : 0);
        }
    }

    /// <summary>
    /// Reads Action elements whose Tag matches a ContentModel action, plus the ValidSound elements
    /// after them. Each ValidSound gives a clip under Resources/Sounds by Name, a table by Start, a
    /// delay by Offset and a NonRandom flag. Matching an Action clears all three of its lists. An
    /// Action with an unknown tag leaves no active action, so its sounds are ignored.
    /// </summary>
    public static void LoadMappingsFromXML(string Filename, ContentModel ContentModel)
    {
        var textAsset = (TextAsset)Resources.Load(Filename);
        if (textAsset == null)
        {
            Debug.Log("Not readable or found");
            return;
        }
        var sr = new StringReader(textAsset.text);
        var r = new XmlTextReader(sr);
        // A null resolver keeps the reader from fetching external DTDs or entities.
        r.XmlResolver = null;

        FightAction activeAction = null;

        while (r.Read())
        {

            if (r.NodeType == XmlNodeType.Element)
            {
                if (r.Name.Equals("Action"))
                {
                    string tag = r.GetAttribute("Tag");
                    activeAction = null;
                    foreach (FightAction fa in ContentModel.actions)
                    {
                        if (fa.tag.Equals(tag))
                        {
                            activeAction = fa;
                            ClipMappingsOnStart[fa] = new List<Clip>();
                            ClipMappingsOnHit[fa] = new List<Clip>();
                            ClipMappingsOnBlocked[fa] = new List<Clip>();
                            break;
                        }
                    }
                }
                else if (activeAction != null && r.Name.Equals("ValidSound"))
                {
                    string name = r.GetAttribute("Name");
                    string type = r.GetAttribute("Start");
                    string when = r.GetAttribute("Offset");
                    string nonRandom = r.GetAttribute("NonRandom");
                    float delay = 0;
                    // A missing or unparsable Offset leaves the delay at 0, so the clip plays on
                    // the event frame.
                    Single.TryParse(when, out delay);
                    List<Clip> currentList = null;
                    if (type.Equals("OnHit"))
                    {
                        currentList = ClipMappingsOnHit[activeAction];
                    }
                    else if(type.Equals("OnStart")){
                        currentList = ClipMappingsOnStart[activeAction];
                    }
                    else if(type.Equals("OnBlocked"))
                    {
                        currentList = ClipMappingsOnBlocked[activeAction];
                    }

                    var sound = Resources.Load("Sounds/" + name);
                    if (sound is AudioClip)
                    {
                        Clip clip = new Clip();
                        clip.AudioClip = (AudioClip)sound;
                        clip.When = delay;
                        if(nonRandom == null)
                        {
                            clip.nonRandom = false;
                        }
                        else
                        {
                            // Compared case-insensitively, so True or TRUE also mark the clip
                            // non-random; an absent attribute means random.
                            clip.nonRandom = nonRandom.ToLower().Equals("true");
                        }
                        currentList.Add(clip);
                    }
                    else
                    {
                        Debug.LogWarning("Sound '"+name+"' not found");
                    }
                }
            }
            else if (r.NodeType == XmlNodeType.EndElement && r.Name.Equals("Action"))
            {
                // Closing an Action stops later ValidSound elements from attaching to it.
                activeAction = null;
            }

        }
        r.Close();
        sr.Close();
        Resources.UnloadUnusedAssets();
    }

    public void Update()
    {
        if (!soundOn)
        {
            return;
        }
        if (model == null)
        {
            return;
        }
        if (preferredSource == null)
        {
            return;
        }
        if (!soundOn)
        {

            return;
        }

        Fighter[] fighters = new Fighter[] { this.model.protagonist, this.model.antagonist };

        foreach(Fighter fighter in fighters)
        {
            // Time.time stays constant within a frame, so this equality matches only on the frame
            // the action started.
            if(fighter.currentAction!=null && fighter.currentAction.startTime == Time.time)
            {
                FightAction fa = fighter.currentAction.action;
                if (!ClipMappingsOnStart.ContainsKey(fa))
                {
                    continue;
                }
                List<Clip> clips = new List<Clip>();
                foreach (Clip c in ClipMappingsOnStart[fa])
                {
                    if (c.nonRandom)
                    {
                        if (c.When > 0)
                        {
                            Clip pending = new Clip();
                            pending.AudioClip = c.AudioClip;
                            pending.When = Time.time + c.When;
                            PendingSounds.Add(pending);
                        }
                        else
                        {
                            preferredSource.PlayOneShot(c.AudioClip);
                        }
                    }
                    else
                    {
                        clips.Add(c);
                    }
                }
                // Of the other clips exactly one plays: Random.Range with integer bounds excludes
                // the maximum, so with three clips the index is 0, 1 or 2.
                if (clips.Count > 0)
                {
                    Clip c =  clips[UnityEngine.Random.Range(0, clips.Count)];
                    if (c.When > 0)
                    {
                        Clip pending = new Clip();
                        pending.AudioClip = c.AudioClip;
                        pending.When = Time.time + c.When;
                        PendingSounds.Add(pending);
                    }
                    else
                    {
                        preferredSource.PlayOneShot(c.AudioClip);
                    }
                }
            }
        }

        foreach (HitRecord rec in model.successfulHits)
        {
            if (rec.when == Time.time)
            {
                // Hits landing this frame use the OnBlocked table if blocked and the OnHit table
                // otherwise.
                Dictionary<FightAction, List<Clip>> mappings = rec.wasBlocked ? ClipMappingsOnBlocked : ClipMappingsOnHit;
                if (!mappings.ContainsKey(rec.how))
                {
                    continue;
                }
                List<Clip> clips = new List<Clip>();
                foreach (Clip c in mappings[rec.how])
                {
                    // Non-random hit clips always go through the pending list, even with zero
                    // delay, so they play on a later frame once Time.time has moved past their due
                    // time.
                    if (c.nonRandom)
                    {
						Clip pending = new Clip();
                        pending.AudioClip = c.AudioClip;
                        pending.When = Time.time + c.When;
                        PendingSounds.Add(pending);
                    }
                    else
                    {
                        clips.Add(c);
                    }
                }
                if (clips.Count > 0)
                {
                    Clip c = clips[UnityEngine.Random.Range(0, clips.Count)];
                    if (c.When > 0)
                    {
                        Clip pending = new Clip();
                        pending.AudioClip = c.AudioClip;
                        pending.When = Time.time + c.When;
                        PendingSounds.Add(pending);
                    }
                    else
                    {
                        preferredSource.PlayOneShot(c.AudioClip);
                    }
                }
            }
        }
        // The index advances only when nothing is removed, so no entry is skipped. Example: a clip
        // with Offset 0.5 queued at 10.0 plays on the first frame after 10.5.
        int i = 0;
        while (i < PendingSounds.Count)
        {
            Clip c = PendingSounds[i];
            if (c.When < Time.time)
            {
                preferredSource.PlayOneShot(c.AudioClip);
                PendingSounds.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }
    }
}
