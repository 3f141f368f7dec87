/*
 * Keeps a two-fighter match's state, saves and restores it as a compact binary stream, and turns
 * touch, mouse and editor keyboard input into single-letter gesture symbols. The match model owns
 * both fighters, their win counts and a list of successful hits. Each setter that matters raises a
 * changed flag that callers poll and then acknowledge. Serialization writes the match header, then
 * each fighter, then an optional tap special and at most one new hit record, through small
 * primitive writer and reader helpers. Reading must follow exactly the same field order. The
 * gesture component samples pointer positions each frame, sends a direction symbol whenever a new
 * one appears, and sends "T" for a plain tap and "." when a pointer is released.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Fighter {
	/// <summary>
	/// Full health is 1; the health setter clamps every assignment into the range 0 to 1.
	/// </summary>
	private float _health = 1f;
	/// <summary>
	/// Null means not blocking; isBlocking tests only this, and the stream stores a presence flag
	/// ahead of the value.
	/// </summary>
	private float? _block;
	private bool _dodge = false;
    private bool _isIntercepting = false;
    private float _poison = 0f;
	private int _chainPosition = 0;
	public ActionFigure actionFigure;
	public readonly List<TransientSkillDelta> transientSkillDeltas = new List<TransientSkillDelta>();
	private ActionInstance _currentAction;
	private List<FightAction> _lockedActions = new List<FightAction>();
	/// <summary>
	/// Set by the health, poison, block, intercept and current-action setters and by lockAction,
	/// and cleared by acknowledgeChanges. isDodging, chainPosition and the currencies setter leave
	/// it unchanged.
	/// </summary>
	private bool changed = true;
	private CurrencyModel _currencies = new CurrencyModel();
	/// <summary>
	/// Written as the first int of every fighter record; ReadVersion throws ModelVersionException
	/// when a stream carries a different number.
	/// </summary>
	private static int SerialVersion = 3;

	public static string CompatibilityString { get { return SerialVersion.ToString(); } }

	/// <summary>
	/// Copies health, poison, a cloned currency model and the same actionFigure reference. Block,
	/// dodge, the current action, deltas and locked actions start at their defaults.
	/// </summary>
	public Fighter clone() {
		Fighter ret = new Fighter();
		ret._health = _health;
		ret._currencies = _currencies.clone();
		ret._poison = _poison;
		ret.actionFigure = actionFigure;
		return ret;
	}

	/// <summary>
	/// Reads fields in exactly the order writeToStream writes them; any change to one side must be
	/// mirrored on the other. chainPosition and isIntercepting are not part of the record.
	/// </summary>
	public void loadFromStream(Stream stream) {
		PrimitiveReader reader = new PrimitiveReader(stream);

		reader.ReadVersion(SerialVersion);

		_health = reader.ReadFloat();
		_poison = reader.ReadFloat();
		_dodge = reader.ReadBool();

		bool hasBlock = reader.ReadBool();
		_block = hasBlock ? reader.ReadFloat() : (float?)null;

		bool hasCurrentAction = reader.ReadBool();
		// ActionInstance reads its own fields from the same stream, so it must consume exactly
		// what its writeToStream produced. Assigning through the property also marks the fighter
		// changed.
		currentAction = hasCurrentAction ? new ActionInstance(stream) : null;

		int count = reader.ReadInt();
		// The currency map is replaced, not merged. If a tag repeats in the stream, the later
		// value wins.
		_currencies.model.Clear();
		for (int x = 0; x < count; x++) {
			string tag = reader.ReadString();
			int val = reader.ReadInt();
			_currencies.model[ tag ] = val;
		}

		int deltaCount = reader.ReadInt();
		transientSkillDeltas.Clear();
		for(int i = 0; i < deltaCount; i++) {
			TransientSkillDelta tsd = new TransientSkillDelta(stream);
			transientSkillDeltas.Add(tsd);
		}

		// Locked actions whose tag is not found come back as null and are left out of the list.
		_lockedActions.Clear();
		int numActions = reader.ReadInt();
		for (int actionNum = 0; actionNum < numActions; actionNum++) {
			FightAction fa = reader.ReadFightAction();
			if (fa != null)
				_lockedActions.Add(fa);
		}
	}

	public void writeToStream(Stream stream) {
		PrimitiveWriter writer = new PrimitiveWriter(stream);
		writer.Write(SerialVersion);
		// Goes through the property getter, so the value is already clamped to 0..1.
		writer.Write(health);
		writer.Write(_poison);
		writer.Write(isDodging);
		// The presence flag is one byte (BitConverter bool), followed by four float bytes only
		// when a block is set.
		writer.Write(block != null);
		if (block != null) {
			writer.Write((float)block);
		}

		bool hasCurrentAction = currentAction != null;
		writer.Write(hasCurrentAction);
		if (hasCurrentAction) {
			currentAction.writeToStream(stream);
		}

		writer.Write(_currencies.model.Count);
		foreach (KeyValuePair<string, int> pair in _currencies.model) {
			writer.Write(pair.Key, true);
			writer.Write(pair.Value);
		}

		writer.Write(transientSkillDeltas.Count);
		foreach (TransientSkillDelta tsd in transientSkillDeltas) {
			tsd.writeToStream(stream);
		}

		writer.Write(_lockedActions.Count);
		foreach (FightAction fa in _lockedActions) {
			writer.Write(fa);
		}
	}

	public bool isDodging {
		get { return _dodge; }
		set { _dodge = value; }
	}
	public ActionInstance currentAction {
		get { return _currentAction; }
		set { changed = true; _currentAction = value; }
	}

	public int chainPosition {
		get { return _chainPosition; }
		set { _chainPosition = value; }
	}

	public float poison {
		get { return _poison; }
		set {
			changed = true;
			_poison = Mathf.Clamp(value, 0f, 1f);
		}
	}

	public float? block {
		get { return _block; }
		set { changed = true; _block = value; }
	}

	public bool isIntercepting
	{
		get { return _isIntercepting; }
		set { changed = true; _isIntercepting = value; }
	}	

	public bool isChanged() {
		if (currentAction != null) {
			// Once the current action reports a change, that change sticks in the fighter's own
			// flag until acknowledgeChanges, even if the action is later swapped out.
			changed |= currentAction.isChanged();
		}
		return changed;
	}

	public void acknowledgeChanges() {
		changed = false;
		if (currentAction != null) {
			currentAction.acknowledgeChanges();
		}
	}

	public ReadOnlyCollection<FightAction> lockedActions {
		// A read-only view over the live list, so actions locked later still show through it.
		get { return _lockedActions.AsReadOnly(); }
	}

	public void lockAction(FightAction fa) {
		_lockedActions.Add(fa);
		changed = true;
	}

	public float health {
		get { return this._health; }
		// Clamps after storing. For example, 1.4 becomes 1 and -0.2 becomes 0, so isAlive is true
		// for any value above 0.
		set {
			changed = true;
			this._health = value;
			if (_health > 1) {
				_health = 1;
			}
			if (_health < 0f) {
				_health = 0f;
			}
		}
	}

	public CurrencyModel currencies {
		get { return _currencies; }
		set { _currencies = value; }
	}

	public bool isAlive
	{
		get { return health > 0f; }
	}

	public bool isBlocking {
		get { return block != null; }
	}
}

[Serializable]
public class Model {
	public enum TimeCorrectionMode {
		None,
		Multiplayer,
		SaveRestore
	}

	/// <summary>
	/// The model's own version. CompatibilityString joins it with the fighter and action versions,
	/// so a change to any of them gives a different string.
	/// </summary>
	private static int SerialVersion = 4;

	/// <summary>
	/// Keyed by Fighter reference; Fighter does not override equality, so two clones count as
	/// different keys.
	/// </summary>
	private Dictionary<Fighter, int> _wins;
	private Fighter _protagonist;
	private Fighter _antagonist;
	private GameStates _gameState;
	private NotifyingList _successfulHits;
	/// <summary>
	/// The most recently added hit. writeToStream sends it once and then clears it, so each hit
	/// crosses the stream a single time.
	/// </summary>
	private HitRecord hitRecordPendingSerialization;
	private TapSpecial _currentTapSpecial = null;
	private bool _firstTurn = true;

	public float tapSpecialEndsAt;

	public TrainingStep currentTrainingStep;

	private bool changed;

	public static string CompatibilityString {
		get {
			StringBuilder builder = new StringBuilder();
			builder.Append(SerialVersion);
			builder.Append(Fighter.CompatibilityString);
			builder.Append(ActionInstance.CompatibilityString);
			return builder.ToString();
		}
	}
	
	public Model() {
		_wins = new Dictionary<Fighter, int>();
		_successfulHits = new NotifyingList();
		_successfulHits.Changed += this.HitListChanged;
		changed = true;
	}

	/// <summary>
	/// The protagonist and antagonist must already be assigned. Their existing objects are filled
	/// in place, and a null fighter key would make the wins indexer throw.
	/// </summary>
	public void loadFromStream(Stream stream, TimeCorrectionMode tMode) {
		PrimitiveReader reader = new PrimitiveReader(stream);

		reader.ReadVersion(SerialVersion);

		float timestamp = reader.ReadFloat();

		wins[ _protagonist ] = reader.ReadInt();
		wins[ _antagonist ] = reader.ReadInt();

		gameState = (GameStates)reader.ReadInt();

		_protagonist.loadFromStream(stream);
		_antagonist.loadFromStream(stream);

		bool hasTapSpecial = reader.ReadBool();
		if (hasTapSpecial) {
			string tag = reader.ReadString();
			// The tap special is looked up by tag; if no tag is present, the current value is left
			// as it was.
			_currentTapSpecial = ContentModel.Singleton.getTapSpecialByTag(tag);
		}

		bool hasStagedHitRecord = reader.ReadBool();
		if (hasStagedHitRecord) {
			HitRecord record = readHitRecordFromStream(stream);
			if (record != null) {
				// Adding fires HitListChanged, which marks the model changed and stages this
				// record as pending again.
				_successfulHits.Add(record);
			}
		}

		// Only multiplayer loads shift action start times. The shift is the gap between the
		// sender's written Time.time and the local one: written at 10.0 and read at 12.5 moves
		// both start times forward by 2.5.
		if (tMode == TimeCorrectionMode.Multiplayer) {
			// Adjust times.
			float elapsed = Time.time - timestamp;
			
			if (_protagonist.currentAction != null) {
				_protagonist.currentAction.startTime += elapsed;
			}
			
			if (_antagonist.currentAction != null) {
				_antagonist.currentAction.startTime += elapsed;
			}
		}
	}

	public void writeToStream(Stream stream) {
		PrimitiveWriter writer = new PrimitiveWriter(stream);

		writer.Write(SerialVersion);
		// Read back as the timestamp used by the multiplayer time correction in loadFromStream.
		writer.Write(Time.time);

		writer.Write(wins[_protagonist]);
		writer.Write(wins[_antagonist]);

		writer.Write((int)gameState);

		_protagonist.writeToStream(stream);
		_antagonist.writeToStream(stream);

		bool hasTapSpecial = (_currentTapSpecial != null);
		writer.Write(hasTapSpecial);
		if (hasTapSpecial) {
			writer.Write(_currentTapSpecial.tag, true);
		}

		bool hasStagedHitRecord = (hitRecordPendingSerialization != null);
		writer.Write(hasStagedHitRecord);
		if (hasStagedHitRecord) {
			writeHitRecordToStream(stream, hitRecordPendingSerialization);

			// Cleared right after writing, so the next stream sends no hit unless another one is
			// added.
			hitRecordPendingSerialization = null;
		}
	}

	HitRecord readHitRecordFromStream(Stream stream) {
		PrimitiveReader reader = new PrimitiveReader(stream);

		// record the hit
		HitRecord record = new HitRecord();
		record.SUID = reader.ReadInt();
		record.when = reader.ReadFloat();
		record.wasBlocked = reader.ReadBool();
		// True maps to the protagonist. The writer sends who == protagonist, so any other fighter
		// reads back as the antagonist.
		record.who = reader.ReadBool()
			? protagonist
			: antagonist;

		record.how = reader.ReadFightAction();
		
		if (record.how == null) {
			Debug.LogError("Action not found!");
			// A record whose action tag cannot be resolved is dropped; loadFromStream then adds
			// nothing to the hit list.
			return null;
		}

		return record;
	}

	void writeHitRecordToStream(Stream stream, HitRecord record) {
		PrimitiveWriter writer = new PrimitiveWriter(stream);

		writer.Write(record.SUID);
		writer.Write(record.when);
		writer.Write(record.wasBlocked);
		writer.Write((record.who == protagonist));
		writer.Write(record.how);
	}

	public bool isChanged() {
		return changed || _protagonist.isChanged() || _antagonist.isChanged();
	}

	public void acknowledgeChanges() {
		changed = false;
		_protagonist.acknowledgeChanges();
		_antagonist.acknowledgeChanges();
	}

	public bool firstTurn {
		get { return _firstTurn; }
		set { _firstTurn = value; changed = true; }
	}

	public TapSpecial currentTapSpecial {
		get { return _currentTapSpecial; }
		set { _currentTapSpecial = value; changed = true; }
	}

	public Fighter protagonist {
		get { return _protagonist; }
		// Assigning a fighter resets its win count to 0. A replaced fighter keeps its old entry in
		// wins, and GetTotalWins still counts it.
		set { _protagonist = value; wins[_protagonist] = 0; }
	}
	
	public Fighter antagonist {
		get { return _antagonist; }
		set { _antagonist = value; wins[_antagonist] = 0; }
	}
	
	public Dictionary<Fighter, int> wins {
		get { return _wins; }
	}

	public GameStates gameState {
		get { return _gameState; }
		set { _gameState = value; }
	}

	public IList successfulHits {
		// Exposed as IList, but Add, Clear and the indexer setter still dispatch to the
		// NotifyingList overrides, so HitListChanged runs.
		get { return _successfulHits; }
	}
	
	void HitListChanged(object sender, EventArgs args) {
		if (_successfulHits.Count > 0) {
			// The last element is staged whatever index changed, and an emptied list stages
			// nothing.
			hitRecordPendingSerialization = ((HitRecord) (_successfulHits[_successfulHits.Count - 1]));
		}
		else {
			hitRecordPendingSerialization = null;
		}

		changed = true;
	}

	public int GetTotalWins() {
		int result = 0;
		// Sums every entry in the dictionary, including fighters no longer assigned. For example,
		// 2 and 1 give 3.
		foreach (int winCount in wins.Values) {
			result += winCount;
		}
		return result;
	}

	bool checkForIndeterminateState(Fighter f) {
		if (f.currentAction == null) {
			return false;
		}
		
		// True when the current action's state has either the Instepping or the Backstepping bit
		// set; a fighter with no action is never indeterminate.
		bool retval = ((f.currentAction.state & ActionInstanceFlags.Instepping) == ActionInstanceFlags.Instepping);
		retval |= ((f.currentAction.state & ActionInstanceFlags.Backstepping) == ActionInstanceFlags.Backstepping);
		return retval;
	}
}

/// <summary>
/// An ArrayList that raises Changed after Add, Clear or an indexer assignment. Other ArrayList
/// mutators are not overridden here and raise nothing.
/// </summary>
public class NotifyingList : ArrayList {  
	public event ChangedEventHandler Changed;  
    
	public NotifyingList() : base() {}
	
	protected virtual void OnChanged(EventArgs e) { 
		if (Changed != null) {
			Changed(this, e);
		}
	}

	public override int Add(object o) {  
		int i = base.Add(o);
		OnChanged(EventArgs.Empty); 
		return i;
	}
	
	public override void Clear() {
		base.Clear();
		OnChanged(EventArgs.Empty); 
	}
	
	public override object this[int index] { 
		set { 
			base[index] = value;  
			OnChanged(EventArgs.Empty); 
		} 
	} 
}

/// <summary>
/// Writes raw values with BitConverter, in the machine's byte order: four bytes for float and int,
/// and one byte for bool.
/// </summary>
public class PrimitiveWriter {
	Stream stream;
	
	public PrimitiveWriter(Stream _stream) {
		stream = _stream;
	}

	public void Write(float f) {
		byte[] bytes = BitConverter.GetBytes(f);
		stream.Write(bytes, 0, bytes.Length);
	}

	public void Write(int i) {
		byte[] bytes = BitConverter.GetBytes(i);
		stream.Write(bytes, 0, bytes.Length);
	}
	
	public void Write(bool b) {
		byte[] bytes = BitConverter.GetBytes(b);
		stream.Write(bytes, 0, bytes.Length);
	}
	
	public void Write(FightAction a) {
		Write(a.tag, true);
	}
	
	/// <summary>
	/// With a size prefix, the four-byte UTF-8 byte count goes first. For example, "ab" is written
	/// as the int 2 followed by two bytes, which is the form ReadString expects.
	/// </summary>
	public void Write(string s, bool prependSize) {
		UTF8Encoding encoder = new UTF8Encoding();
		byte[] bytes = encoder.GetBytes(s);

		if (prependSize) {
			Write(bytes.Length);
		}

		stream.Write(bytes, 0, bytes.Length);
	}
}

public class PrimitiveReader {
	Stream stream;
	/// <summary>
	/// An eight-byte scratch buffer reused by every fixed-size read, so values must be consumed
	/// before the next read.
	/// </summary>
	byte[] buffer;
	
	public PrimitiveReader(Stream _stream) {
		stream = _stream;
		buffer = new byte[8];
	}

	public string ReadString() {
		int length = ReadInt();
		if (length < 0) {
			throw new InvalidDataException();
		}
		// A zero length yields an empty array and so an empty string.
		byte[] bytes = ReadBytes(length);
		UTF8Encoding decoder = new UTF8Encoding();
		string ret = decoder.GetString(bytes);
		return ret;
	}

	private byte[] ReadBytes(int length) {
		MemoryStream collected = new MemoryStream();
		// Reads in chunks of at most 4096 bytes. A length of 10000 is collected as 4096, 4096 and
		// 1808. If the stream ends early, the loop stops and a shorter array is returned.
		byte[] chunk = new byte[Math.Min(length, 4096)];
		int remaining = length;
		while (remaining > 0) {
			int read = stream.Read(chunk, 0, Math.Min(remaining, chunk.Length));
			if (read <= 0) {
				break;
			}
			collected.Write(chunk, 0, read);
			remaining -= read;
		}
		return collected.ToArray();
	}
	
	public FightAction ReadFightAction() {
		string tag = ReadString();
		// An unknown tag logs an error and returns null; callers decide whether to drop the entry.
		FightAction ret = ContentModel.Singleton.getActionByTag(tag);

		if (ret == null) {
			UnityEngine.Debug.LogError("Action not found!");
		}

		return ret;
	}

	public void ReadVersion(int expectedVersion) {
		int version = ReadInt();
		if (version != expectedVersion) {
			throw new ModelVersionException();
		}
	}

	public float ReadFloat() {
		stream.Read(buffer, 0, 4);
		float f = BitConverter.ToSingle(buffer, 0);
		return f;
	}
	
	public int ReadInt() {
		stream.Read(buffer, 0, 4);
		int i = BitConverter.ToInt32(buffer, 0);
		return i;
	}
	
	public bool ReadBool() {
		stream.Read(buffer, 0, 1);
		bool b = BitConverter.ToBoolean(buffer, 0);
		return b;
	}
}
/// <summary>
/// Hands out 0, 1, 2 and so on from one shared instance; the counter restarts with each process.
/// </summary>
class SessionUniqueIDProvider {
	public static SessionUniqueIDProvider Singleton = new SessionUniqueIDProvider();

	int Current = 0;

	public int NewSUID() {
		return Current++;
	}
}

public class NewGesture : Gesture {

	/// <summary>
	/// A fraction of screen height. At 1080 pixels, a pointer must travel more than 54 pixels from
	/// its first sample before a direction counts.
	/// </summary>
	public float deadzone = 0.05f;

	/// <summary>
	/// Seconds, used both for the cooldown after a button hit and for the keyboard release delay.
	/// </summary>
	public float temporalDeadzone = 0.33f;

	public bool tapBlocks = false;

	public Collider[] uiButtons;
	public Camera uiCamera;

	/// <summary>
	/// When the editor keyboard release "." is due; null while a key symbol is held.
	/// </summary>
	private float? releaseAt;

	/// <summary>
	/// Screen-position samples per pointer: touch finger ids, with -1 for the mouse.
	/// </summary>
	private Dictionary<int, List<Vector2>> positionsByFinger = new Dictionary<int, List<Vector2>>();

	/// <summary>
	/// Whether each pointer began on the right half of the screen; it is passed with every symbol
	/// for that pointer.
	/// </summary>
	private Dictionary<int, bool> startedOnRight = new Dictionary<int, bool>();

	/// <summary>
	/// The last direction sent per pointer, with -2 for the editor keyboard. If an entry exists,
	/// the release is not treated as a tap.
	/// </summary>
	private Dictionary<int, string> priorSymbol = new Dictionary<int, string>();

	private Dictionary<Collider, string> buttons = new Dictionary<Collider, string>();
	private Dictionary<Collider, Camera> buttonCameras = new Dictionary<Collider, Camera>();

	/// <summary>
	/// A countdown after a button hit. While it is above 0, checkAboutButtonTap ignores every
	/// button; Update lowers it until it drops below 0.
	/// </summary>
	private float tapState = -1f;

	public void Start() {
	}

	/// <summary>
	/// Runs once per released pointer and always finishes by sending "." unless no handler is
	/// attached. A registered button fires only when the pointer moved more than 30 pixels sideways
	/// from its first sample. Otherwise a pointer that sent no direction and did not start on a UI
	/// collider sends "T" first.
	/// </summary>
	private void EndRecording(int fingerID) {
		if (GestureHandlers == null) {
			return;
		}

		List<Vector2> positions = positionsByFinger[fingerID];
		if (positions.Count < 1) {
			// A direction sent in this frame cleared the samples; the release still follows.
			GestureHandlers(".", startedOnRight[fingerID]);
			return;
		}

		bool isUnderwayTap = !priorSymbol.ContainsKey(fingerID);

		// Called even when a direction was already sent, so a release that started on a button
		// still starts the cooldown.
		string button = this.checkAboutButtonTap(positions[0], fingerID);
		bool onUI = false;

		if (isUnderwayTap && uiCamera != null) {
			foreach (Collider c in uiButtons) {
				Ray ray = uiCamera.ScreenPointToRay(positions[0]);
				RaycastHit rch;

				if (c.Raycast(ray, out rch, 50f)) {
					onUI = true;
				}
			}
		}

		if (button != null) {
			Vector3 delta = (positions[positions.Count-1] - positions[0]);
			delta.Scale(new Vector3(1,0,0));  // filter out y because iOS likes to "snap" things

			if (delta.magnitude > 30f) {
				GestureHandlers(button, startedOnRight[fingerID]);
			}
		}
		else if (isUnderwayTap && !onUI) {		
			GestureHandlers("T", startedOnRight[fingerID]);
		}
		GestureHandlers(".", startedOnRight[fingerID]);
	}

	private string ParseMotionRecords(List<Vector2> positions) {
		if (positions.Count < 1) {
			return null;
		}

		// A single sample has zero displacement, so with a non-negative deadzone the Count-2 index
		// below is reached only with two or more samples.
		Vector2 delta = (positions[positions.Count - 1] - positions[0]);
		float mag = delta.magnitude;
		float deadzoneSize = deadzone * Screen.height;

		bool meetsFirstMotionRequirement = ( mag > deadzoneSize );

		if (meetsFirstMotionRequirement) {
			// The direction comes from the last two samples, not the whole path, so it reflects
			// the current movement.
			Vector2 lastDelta = (positions[positions.Count-1] - positions[positions.Count-2]);

			StringBuilder builder = new StringBuilder();
			MapDeltaToSymbol(lastDelta, builder);
			string ret = builder.ToString();

			return ret;
		}

		return null;
	}

	private double RadianToDegree(double angle) {
		return (angle * 180.0 / Math.PI);
	}

	private void MapDeltaToSymbol(Vector2 delta, StringBuilder builder) {
		// The arguments are swapped, so 0 degrees is up, 90 is right, -90 is left and ±180 is
		// down.
		double angleR = Math.Atan2(delta.x, delta.y);
		float angle = (float)this.RadianToDegree(angleR);

		// Now convert from angle into the appropriate hemisphere, with the remainder
		// of the hemisphere representing a "diagonal"; in this case, a null recognition
		// result
		bool northSphere = (Math.Abs(angle) < 30);
		// North and south accept 30 degrees either side, while east and west accept 45. Angles
		// between those bands append nothing: a delta of (1,1) is 45 degrees and yields an empty
		// string, while (0,5) gives N.
		bool eastSphere = (Math.Abs(angle-90) < 45);
		bool westSphere = (Math.Abs(angle-(-90)) < 45);
		bool southSphere = Math.Abs(Math.Abs(angle) - 180) < 30;

		int count = 0;
		count += (northSphere) ? 1 : 0;
		count += (eastSphere) ? 1 : 0;
		count += (westSphere) ? 1 : 0;
		count += (southSphere) ? 1 : 0;

		if (count > 1) {
			Debug.LogWarning("Warning: gesture kit (NewGesture) is getting multidirectional results. Review MapDeltaToSymbol");
		}

		if (northSphere) {
			builder.Append("N");
		}
		else if (southSphere) {
			builder.Append("S");
		}
		else if (westSphere) {
			builder.Append("W");
		}
		else if (eastSphere) {
			builder.Append("E");
		}
	}

	/// <summary>
	/// Casts a ray from each button's own camera through the point, up to 50 units, and returns the
	/// sequence of the first hit. Overlapping colliders resolve in dictionary order.
	/// </summary>
	private string checkAboutButtonTap(Vector3 rawPosition, int fingerID) {
		if (tapState > 0f) {
			return null;
		}

		foreach (Collider c in buttons.Keys) {
			Camera camera = buttonCameras[c];

			Ray ray = camera.ScreenPointToRay(rawPosition);
			RaycastHit rch;
			if (c.Raycast(ray, out rch, 50f)) {

				tapState = temporalDeadzone;
				return buttons[c];
			}
		}

		return null;
	}

	private void addPositionToTouch(Vector3 rawPosition, int fingerID) {
		Vector2 position = new Vector2(rawPosition.x, rawPosition.y);
		List<Vector2> positions = positionsByFinger[fingerID];
		if (positions.Count > 0) {
			// Squared distance, so a sample needs to move more than about 1.73 pixels. A 1-pixel
			// step (1) is skipped, and a 2-pixel step (4) is kept.
			float dist = (positions[positions.Count-1] - position).sqrMagnitude;
			if (dist > 3) {
				positions.Add(rawPosition);
			}
		}
		else {
			positions.Add(rawPosition);
		}
	}

	public override void addButton(Camera camera, Collider c, string sequence) {
		// Registering the same collider again replaces both its sequence and its camera.
		buttons[c] = sequence;
		buttonCameras[c] = camera;
	}

	public override void removeButton(Collider c) {
		buttons.Remove(c);
		buttonCameras.Remove(c);
	}

	private void Update() {
		if (tapState >= 0f) {
			tapState -= Time.deltaTime;
		}

		if (Application.isEditor) {
			bool buttonDownFire = Input.GetButtonDown("Fire1");
			float horizontal = Input.GetAxis("Horizontal");
			float vertical = Input.GetAxis("Vertical");

			// Any axis past 0.1 counts as pressed, but a symbol needs 0.7. In between, nothing is
			// sent and the release timer is not armed.
			bool keyDown = buttonDownFire || (Mathf.Abs(horizontal) > 0.10f) || (Mathf.Abs(vertical) > 0.10f);

			if (keyDown) {
				string result = null;
				if (buttonDownFire) {
					result = "T";
				}
				else if (horizontal < -0.7f) {
					result = "W";
				}
				else if (horizontal > 0.7f) {
					result = "E";
				}
				else if (vertical < -0.7f) {
					result = "S";
				}
				else if (vertical > 0.7f) {
					result = "N";
				}

				// A held key is not resent; only a change of symbol is a transition.
				bool isTransition = (result != null) && (!priorSymbol.ContainsKey(-2) || priorSymbol[-2] != result);

				if (isTransition) {
					releaseAt = null;
					priorSymbol[-2] = result;

					GestureHandlers(result, false);
				}
			}
			else {
				if (!releaseAt.HasValue) {
					// Armed once per release. For example, keys let go at 5.0 with 0.33 send "."
					// on the first frame after 5.33.
					releaseAt = Time.time + temporalDeadzone;
				}
			}

			if (releaseAt.HasValue && releaseAt.Value < Time.time) {
				if (priorSymbol.ContainsKey(-2)) {
					GestureHandlers(".", false);
					priorSymbol.Remove(-2);
				}
			}
		}

		float halfScreen = (Screen.width / 2f);

		// Mine all touches
		foreach (Touch t in Input.touches) {
			if (!positionsByFinger.ContainsKey(t.fingerId)) {
				// Tracking starts only on Began. A Canceled touch that was never tracked sends "T"
				// and "." at once.
				if (t.phase == TouchPhase.Began) {
					positionsByFinger[t.fingerId] = new List<Vector2>();
					startedOnRight[t.fingerId] = (t.position.x > halfScreen);
				}
				else if (t.phase == TouchPhase.Canceled) {
					GestureHandlers("T", false);
					GestureHandlers(".", false);
				}
			}

			if (positionsByFinger.ContainsKey(t.fingerId)) {
				Vector3 pos = t.position;
				addPositionToTouch(pos, t.fingerId);
			}
		}

		// For the editor, do the mouse too
		if (Input.GetMouseButtonDown(0) && Input.touchCount < 1) {
			positionsByFinger[-1] = new List<Vector2>();
			startedOnRight[-1] = (Input.mousePosition.x > halfScreen);
		}

		if (positionsByFinger.ContainsKey(-1)) {
			Vector3 pos = Input.mousePosition;
			addPositionToTouch(pos, -1);
		}

		// Now go back over all tracked touches and dispatch them
		Queue<int> toRemove = new Queue<int>();

		if (Input.GetMouseButtonUp(0)) {
			toRemove.Enqueue(-1);
		}
		// for simplicity, just end ALL touches that already have Ended phase
		foreach (int fingerID in positionsByFinger.Keys) {
			if (fingerID == -1) {
				continue;
			}

			bool keepFingerID = false;
			foreach (Touch t in Input.touches) {
				bool sameFingerID = (t.fingerId == fingerID);
				bool shouldRemove = (t.phase == TouchPhase.Canceled) || (t.phase == TouchPhase.Ended);

				keepFingerID |= (sameFingerID && !shouldRemove);
			}

			if (!keepFingerID) {
				toRemove.Enqueue(fingerID);
			}
		}

		// Runs before the removal loop, so a swipe finishing in its last frame is still sent
		// first.
		foreach (KeyValuePair<int,List<Vector2>> pair in positionsByFinger) {
			int fingerID = pair.Key;
			string sequenceEvent = ParseMotionRecords(pair.Value);
			string priorSymbol = this.priorSymbol.ContainsKey(fingerID) ? this.priorSymbol[fingerID] : null;
			if (sequenceEvent != null && sequenceEvent != priorSymbol) {
				// Clearing the samples means the next direction must pass the deadzone again from
				// a fresh start point.
				pair.Value.Clear();

				GestureHandlers(sequenceEvent, startedOnRight[fingerID]);

				this.priorSymbol[fingerID] = sequenceEvent;
			}
		}

		foreach (int fingerID in toRemove) {
			if (positionsByFinger.ContainsKey(fingerID)) {
				EndRecording(fingerID);
				positionsByFinger.Remove(fingerID);
				if (priorSymbol.ContainsKey(fingerID)) {
					priorSymbol.Remove(fingerID);
				}
			}
		}
	}
}
/// <summary>
/// Base for gesture sources; GestureHandlers receives each symbol and whether its pointer began on
/// the right half of the screen.
/// </summary>
public abstract class Gesture : MonoBehaviour
{
	public GestureSequenceHandler GestureHandlers;
	
	public abstract void addButton(Camera camera, Collider c, string sequence);
	public abstract void removeButton(Collider c);
}
