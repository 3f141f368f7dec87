/*
 * ActionInstance is one running use of a FightAction: its start time, fulfilment flags,
 * session-unique id and state flags, plus a change flag that each state write sets and
 * acknowledgeChanges clears. ActionInstance and TransientSkillDelta serialize with a leading
 * version number, and each stream constructor reads fields in the order writeToStream writes them.
 * HitRecord equality compares SUIDs only. TransientSkillDelta stores a temporary skill change with
 * an absolute expiry time.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;


public class ActionInstance {
	/// <summary>
	/// Written first by writeToStream and checked by ReadVersion when reading.
	/// </summary>
	public static int SerialVersion = 4;
	public static string CompatibilityString { 
		get {
			return SerialVersion.ToString();
		}
	}
	
	public bool isChanged(){
		return changed;
	}
	public void acknowledgeChanges(){
		changed = false;
	}
	
	public FightAction action;
	public float startTime;
	public bool fulfilled;
	public bool secondaryFulfilled;
	public bool createdHitRecord;
	public int SUID;
	
	/// <summary>
	/// Starts true, and both constructors set state, so a new or loaded instance counts as changed.
	/// </summary>
	private bool changed = true;
	
	private ActionInstanceFlags _state;
	public ActionInstanceFlags state{
		get {
			return _state;
		}
		set{
			changed = true;
			_state = value;
		}
	}

	public ActionInstance(FightAction _action) {
		action = _action;
		startTime = Time.time;
		fulfilled = false;
		secondaryFulfilled = false;
		SUID = SessionUniqueIDProvider.Singleton.NewSUID();
		state = ActionInstanceFlags.None;
	}

	//Constructing from stream -- Don't generate new SUID, we may want to call constructor from stream from singleton accessor
	public ActionInstance(Stream stream) {
		// createdHitRecord is not in the stream and stays false after loading.
		PrimitiveReader pr = new PrimitiveReader(stream);
		pr.ReadVersion(SerialVersion);
		startTime = pr.ReadFloat();
		fulfilled = pr.ReadBool();
		secondaryFulfilled = pr.ReadBool();
		SUID = pr.ReadInt();
		action = pr.ReadFightAction();
		state = (ActionInstanceFlags) pr.ReadInt();
	}

	/// <summary>
	/// Any field added here must be read at the same position in the stream constructor.
	/// </summary>
	public void writeToStream(Stream stream) {
		PrimitiveWriter pw = new PrimitiveWriter(stream);
		pw.Write(SerialVersion);
		pw.Write(startTime);
		pw.Write(fulfilled);
		pw.Write(secondaryFulfilled);
		pw.Write(SUID);
		pw.Write(action);
		pw.Write((int) state);
	}

	/// <summary>
	/// True only in the frame the instance was created, since Time.time stays the same within a
	/// frame.
	/// </summary>
	public bool justStarted() {
		return startTime == Time.time;
	}
}

public class HitRecord{
	/// <summary>
	/// Each record takes a new id when built; both Equals overloads compare only this id.
	/// </summary>
	public int SUID = SessionUniqueIDProvider.Singleton.NewSUID();
	public HitRecord(){
	}
	
	public override bool Equals(object obj){
		if(obj is HitRecord){
			return ((HitRecord) obj).SUID == SUID;
		}
		return false;
	}
	public bool Equals(HitRecord obj){
		return obj.SUID == SUID;
	}

	public float when;
	public Fighter who;
	public FightAction how;
	public bool wasBlocked;
	public float effectiveStrength;
	public string announcement;
}

public class TransientSkillDelta{
	public static int SerialVersion = 1;
	public static string CompatibilityString { 
		get {
			return SerialVersion.ToString();
		}
	}
	public readonly string skill;
	public readonly int delta;
	/// <summary>
	/// Absolute time: created at 20 with a lifetime of 5 gives 25.
	/// </summary>
	public readonly float endOfLife;

	public TransientSkillDelta(string _skill, int _delta, float lifetime){
		skill = _skill;
		delta = _delta;
		endOfLife = Time.time + lifetime;
	}
	
	//Construct from Stream
	public TransientSkillDelta(Stream stream){
		// endOfLife is read back as stored, so no lifetime is added again.
		PrimitiveReader pr = new PrimitiveReader(stream);
		pr.ReadVersion (SerialVersion);
		skill = pr.ReadString ();
		delta = pr.ReadInt ();
		endOfLife = pr.ReadFloat ();
	}
	
	public void writeToStream(Stream stream){
		PrimitiveWriter pw = new PrimitiveWriter (stream);
		pw.Write (SerialVersion);
		pw.Write (skill, true);
		pw.Write (delta);
		pw.Write (endOfLife);
	}
}
