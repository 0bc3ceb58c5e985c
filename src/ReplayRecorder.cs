/*
 * Records the transforms of named actors into a Film of timed frames, plays a Film back onto a
 * second set of named transforms, and converts Films to and from a compact JSON form. Actors are
 * registered by name, StartRecording resets state, and each LateUpdate or FixedUpdate then calls
 * CaptureFrame, which stores only actors whose transform changed since their last stored value.
 * Playback and export read those sparse frames. The export replaces actor names with hex ids and
 * drops values equal to the previous ones to two decimals, and the import rebuilds full frames by
 * carrying earlier values forward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MiniJSON;

public class ReplayRecorder : MonoSingleton<ReplayRecorder>
{
	/// <summary>
	/// Binds a registered name to a transform; each ignore flag keeps that component at its last
	/// recorded value while recording and leaves it untouched during playback.
	/// </summary>
	public class Actor
	{
		public Transform transform;
		public bool ignorePosition;
		public bool ignoreRotation;
		public bool ignoreScale;
	}

	/// <summary>
	/// Number of update ticks skipped between captures; 2 records ticks 0, 3, 6 and so on, and
	/// negative values act as 0.
	/// </summary>
	public int frameSkipCount = 0;
    /// <summary>
    /// When true every captured tick stores every actor, not only the ones that changed.
    /// </summary>
    public bool recordAllFrames = false;
    /// <summary>
    /// When true the export writes all ten components for every actor in every frame instead of
    /// only the changed ones.
    /// </summary>
    public bool exportAllFrames = false;
	/// <summary>
	/// Selects whether CaptureFrame runs from FixedUpdate or from LateUpdate.
	/// </summary>
	public bool useFixedUpdate = false;

	bool firstFrameRecorded = false;

	public bool IsRecording { get; private set; }
	private Film film;

	private Dictionary<string, Actor> actors;
	private Dictionary<string, Actor> playbackActors;
	/// <summary>
	/// Last stored transform per actor, used by CaptureFrame to detect changes; ResumeRecording
	/// treats a non-null map as proof that StartRecording ran.
	/// </summary>
	private Dictionary<string, Film.TransformInfo> lastFrames;

	/// <summary>
	/// Copied into each captured frame as its time, so frame times follow this value and not the
	/// engine clock.
	/// </summary>
	public float distance = 0f;
	public float currentTime = 0f;

	float accumulatedDelta = 0;
	int frameCount = 0;

	/// <summary>
	/// A name already registered keeps its first transform and flags; the call is then a no-op.
	/// </summary>
	public void AddActor(string name, Transform t, bool ignorePosition = false, bool ignoreRotation = false, bool ignoreScale = false)
	{
		if (actors == null)
		{
			actors = new Dictionary<string, Actor>();
		}
		if (!actors.ContainsKey(name))
		{
			Actor a = new Actor();
			a.transform = t;
			a.ignorePosition = ignorePosition;
			a.ignoreRotation = ignoreRotation;
			a.ignoreScale = ignoreScale;
			actors.Add(name, a);
		}
	}

	public void RemoveActor(string name)
	{
		if (actors != null && actors.ContainsKey(name))
		{
			actors.Remove(name);
		}
	}

	/// <summary>
	/// Registers a target for PlayAt; names must match the recorded actor names for their values to
	/// be applied.
	/// </summary>
	public void AddPlaybackActor(string name, Transform t, bool ignorePosition = false, bool ignoreRotation = false, bool ignoreScale = false)
	{
		if (playbackActors == null)
		{
			playbackActors = new Dictionary<string, Actor>();
		}
		if (!playbackActors.ContainsKey(name))
		{
			Actor a = new Actor();
			a.transform = t;
			a.ignorePosition = ignorePosition;
			a.ignoreRotation = ignoreRotation;
			a.ignoreScale = ignoreScale;
			playbackActors.Add(name, a);
		}
	}

	public void RemovePlaybackActor(string name)
	{
		if (playbackActors != null && playbackActors.ContainsKey(name))
		{
			playbackActors.Remove(name);
		}
	}

	/// <summary>
	/// Reads actors.Count, so at least one AddActor call must come first.
	/// </summary>
	public void StartRecording()
	{
		if (lastFrames == null)
		{
			lastFrames = new Dictionary<string, Film.TransformInfo>(actors.Count * 2);
		}
		else
		{
			lastFrames.Clear();
		}
		film = new Film();
		currentTime = 0;
		frameCount = 0;
		IsRecording = true;
	}

	public void PauseRecording()
	{
		IsRecording = false;
	}

	/// <summary>
	/// Does nothing until StartRecording has run once; the existing film and change state are kept.
	/// </summary>
	public void ResumeRecording()
	{
		if (lastFrames != null)
		{
			IsRecording = true;
		}
	}

	/// <summary>
	/// Also returns the film after a pause, and returns the same instance until the next
	/// StartRecording.
	/// </summary>
	public Film StopRecording()
	{
		IsRecording = false;
		return film;
	}

	/// <summary>
	/// Evaluates the film at the given time and writes the result onto the playback actors; frame
	/// entries with no registered playback name are skipped.
	/// </summary>
	public void PlayAt(Film film, float time, Vector3? displacement = null)
	{
		Film.FrameInfo fi = film.Evaluate(time);
		Vector3 dis = displacement != null ? (Vector3)displacement : Vector3.zero;
		
		foreach (var kvp in fi.changedTransforms)
		{
			Actor ai;
			if (playbackActors.TryGetValue(kvp.Key, out ai))
			{
				Transform t = ai.transform;
				// The displacement is subtracted, so passing (10,0,0) shifts every played position
				// 10 units toward negative x.
				if (!ai.ignorePosition) t.position = kvp.Value.position - dis;
				if (!ai.ignoreRotation) t.rotation = kvp.Value.rotation;
				if (!ai.ignoreScale) t.localScale = kvp.Value.localScale;
			}
		}
	}

	/// <summary>
	/// Returns false when the actor is absent from the evaluated frame, which happens when it did
	/// not change at that point in the recording.
	/// </summary>
	public bool GetTransformInfoAt(Film film, string actorName, float time, out Film.TransformInfo transformInfo)
	{
		Film.FrameInfo fi = film.Evaluate(time);
		return fi.changedTransforms.TryGetValue(actorName, out transformInfo);
	}

	/// <summary>
	/// Produces a JSON array of [time, {id: {component: value}}] entries followed by the list of
	/// actor names, where the index of a name in that list is its id in hex.
	/// </summary>
	public string ExportFilmAsJSON(Film film)
	{
		List<object> frameList = new List<object>(4);

		int actorCountTimesTwo = actors.Count * 2;
		Dictionary<string, string> nameDict = new Dictionary<string, string>(actorCountTimesTwo);
		Dictionary<string, Film.TransformInfo> lastFrames = new Dictionary<string, Film.TransformInfo>(actorCountTimesTwo);
		List<string> nameList = new List<string>(actorCountTimesTwo);

		for (int i = 0; i < film.FrameCount; i++)
		{
			Film.FrameInfo frame = film.GetFrame(i);
			List<object> miniFrame = new List<object>(4);
			miniFrame.Add(frame.time);

			var changedTransformsDict = new Dictionary<string, object>(frame.changedTransforms.Count << 1);
			int actorCount = 0;
			foreach (var info in frame.changedTransforms)
			{
				if (!nameDict.ContainsKey(info.Key))
				{
					// Ids follow first appearance: the first name gets "0", the eleventh gets "A".
					nameDict.Add(info.Key, nameDict.Count.ToString("X"));
					nameList.Add(info.Key);
				}
				var propDict = new Dictionary<string, object>(18);
				bool addedProperty = false;
				Film.TransformInfo previousInfo;
				// Delta path: only components whose two-decimal text differs from the value last
				// exported for this actor are written.
				if (!exportAllFrames && i > 0 && lastFrames.TryGetValue(info.Key, out previousInfo))
				{
					addedProperty |= AddIfNecessary("x", propDict, info.Value.position.x, previousInfo.position.x);
					addedProperty |= AddIfNecessary("y", propDict, info.Value.position.y, previousInfo.position.y);
					addedProperty |= AddIfNecessary("z", propDict, info.Value.position.z, previousInfo.position.z);

					addedProperty |= AddIfNecessary("a", propDict, info.Value.rotation.x, previousInfo.rotation.x);
					addedProperty |= AddIfNecessary("b", propDict, info.Value.rotation.y, previousInfo.rotation.y);
					addedProperty |= AddIfNecessary("c", propDict, info.Value.rotation.z, previousInfo.rotation.z);
					addedProperty |= AddIfNecessary("d", propDict, info.Value.rotation.w, previousInfo.rotation.w);

					addedProperty |= AddIfNecessary("i", propDict, info.Value.localScale.x, previousInfo.localScale.x);
					addedProperty |= AddIfNecessary("j", propDict, info.Value.localScale.y, previousInfo.localScale.y);
					addedProperty |= AddIfNecessary("k", propDict, info.Value.localScale.z, previousInfo.localScale.z);

					// Updates the reference only here, so unchanged components keep comparing
					// against the last value that was exported in full or as a delta.
					lastFrames[info.Key] = info.Value;
				}
				else
				{
					propDict.Add("x", info.Value.position.x);
					propDict.Add("y", info.Value.position.y);
					propDict.Add("z", info.Value.position.z);

					propDict.Add("a", info.Value.rotation.x);
					propDict.Add("b", info.Value.rotation.y);
					propDict.Add("c", info.Value.rotation.z);
					propDict.Add("d", info.Value.rotation.w);

					propDict.Add("i", info.Value.localScale.x);
					propDict.Add("j", info.Value.localScale.y);
					propDict.Add("k", info.Value.localScale.z);

					if (!lastFrames.ContainsKey(info.Key))
					{
						lastFrames.Add(info.Key, info.Value);
					}
					else
					{
						lastFrames[info.Key] = info.Value;
					}
					addedProperty = true;
				}
				if (addedProperty)
				{
					changedTransformsDict.Add(nameDict[info.Key], propDict);
					actorCount++;
				}
			}
			// Frames where nothing differed visibly are dropped entirely, so the exported frame
			// count can be lower than FrameCount.
			if (actorCount > 0)
			{
				miniFrame.Add(changedTransformsDict);
				frameList.Add(miniFrame);
			}
		}
		// The name table is the last array element; ImportFilmFromJSON reads it from there before
		// the frames.
		frameList.Add(nameList);
		string result = Json.Serialize(frameList);
		GC.Collect();
		return result;
	}

	/// <summary>
	/// Reverses ExportFilmAsJSON, restoring full transforms for each actor present in a frame by
	/// filling omitted components from that actor's previous imported value.
	/// </summary>
	public Film ImportFilmFromJSON(string json)
	{
		List<object> frameList = Json.Deserialize(json) as List<object>;
		Film film = new Film();
		// Every element but the last is a frame, so the frame loop stops one short of the end.
		List<object> nameList = frameList[frameList.Count - 1] as List<object>;
		int nameListCountTimesTwo = nameList.Count * 2;
		Dictionary<string, string> nameDict = new Dictionary<string, string>(nameListCountTimesTwo);
		Dictionary<string, Film.TransformInfo> lastFrames = new Dictionary<string, Film.TransformInfo>(nameListCountTimesTwo);

		for (int i = 0; i < nameList.Count; i++)
		{
			// Rebuilds the hex id to name mapping with the same ToString("X") format the export
			// used.
			nameDict.Add(i.ToString("X"), nameList[i].ToString());
		}

		for (int i = 0; i < frameList.Count - 1; i++)
		{
			Film.FrameInfo frameInfo;
			frameInfo = new Film.FrameInfo();

			List<object> miniFrame = frameList[i] as List<object>;
			frameInfo.time = Convert.ToSingle(miniFrame[0]);



			// Each exported frame has at least one actor, so index 1 is present for input written
			// by ExportFilmAsJSON.
			var changedTransformsDict = miniFrame[1] as Dictionary<string, object>;
			frameInfo.changedTransforms = new Dictionary<string, Film.TransformInfo>(changedTransformsDict.Count << 1);
			foreach (var info in changedTransformsDict)
			{
				string realPropName = nameDict[info.Key];
				var propDict = info.Value as Dictionary<string, object>;

				Film.TransformInfo transformInfo;
				transformInfo = new Film.TransformInfo();

				Film.TransformInfo previousInfo;
				// A missing key in propDict means the value did not change, so the previous
				// component is used.
				if (i > 0 && lastFrames.TryGetValue(realPropName, out previousInfo))
				{
					float x = GetValueOrUsePrevious("x", propDict, previousInfo.position.x);
					float y = GetValueOrUsePrevious("y", propDict, previousInfo.position.y);
					float z = GetValueOrUsePrevious("z", propDict, previousInfo.position.z);
					transformInfo.position = new Vector3(x, y, z);

					float a = GetValueOrUsePrevious("a", propDict, previousInfo.rotation.x);
					float b = GetValueOrUsePrevious("b", propDict, previousInfo.rotation.y);
					float c = GetValueOrUsePrevious("c", propDict, previousInfo.rotation.z);
					float d = GetValueOrUsePrevious("d", propDict, previousInfo.rotation.w);
					transformInfo.rotation = new Quaternion(a, b, c, d);

					float i2 = GetValueOrUsePrevious("i", propDict, previousInfo.localScale.x);
					float j = GetValueOrUsePrevious("j", propDict, previousInfo.localScale.y);
					float k = GetValueOrUsePrevious("k", propDict, previousInfo.localScale.z);
					transformInfo.localScale = new Vector3(i2, j, k);

					lastFrames[realPropName] = transformInfo;
				}
				else
				{
					previousInfo = new Film.TransformInfo();

					// On an actor's first appearance all ten keys must be present, as the export
					// always writes them there.
					float x = Convert.ToSingle(propDict["x"]);
					float y = Convert.ToSingle(propDict["y"]);
					float z = Convert.ToSingle(propDict["z"]);
					transformInfo.position = new Vector3(x, y, z);

					float a = Convert.ToSingle(propDict["a"]);
					float b = Convert.ToSingle(propDict["b"]);
					float c = Convert.ToSingle(propDict["c"]);
					float d = Convert.ToSingle(propDict["d"]);
					transformInfo.rotation = new Quaternion(a, b, c, d);

					float i2 = Convert.ToSingle(propDict["i"]);
					float j = Convert.ToSingle(propDict["j"]);
					float k = Convert.ToSingle(propDict["k"]);
					transformInfo.localScale = new Vector3(i2, j, k);

					lastFrames.Add(realPropName, transformInfo);
				}

				frameInfo.changedTransforms.Add(realPropName, transformInfo);
			}
			film.Expose(frameInfo);
		}
		GC.Collect();
		return film;
	}

	/// <summary>
	/// Compares values as strings formatted with F, two decimals in the current culture, so 1.234
	/// and 1.231 both give "1.23" and nothing is added.
	/// </summary>
	private bool AddIfNecessary(string key, IDictionary target, float newValue, float previousValue)
	{
		var sNew = string.Format("{0:F}", newValue);
		var sPrev = string.Format("{0:F}", previousValue);

		if (!sNew.Equals(sPrev))
		{
			target.Add(key, newValue);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Converts through Convert.ToSingle since the JSON parser may return integer or double types.
	/// </summary>
	private float GetValueOrUsePrevious(string key, Dictionary<string,object> dict, float previousValue)
	{
		object o;
		if (dict.TryGetValue(key, out o))
		{
			return Convert.ToSingle(o);
		}
		return previousValue;
	}

	void LateUpdate()
	{
		if (!useFixedUpdate)
			CaptureFrame(false);
	}

	void FixedUpdate()
	{
		if (useFixedUpdate)
			CaptureFrame(true);
	}

	/// <summary>
	/// Only every (frameSkipCount + 1)-th call records; frameCount counts calls made while
	/// recording, skipped ones included.
	/// </summary>
	public void CaptureFrame(bool useFixedDeltaTime)
	{
		if (IsRecording)
		{
			if (frameCount % Mathf.Max(frameSkipCount + 1, 1) == 0)
			{
				currentTime = distance;
				accumulatedDelta = 0;
				Film.FrameInfo frame;
				frame = new Film.FrameInfo();
				frame.time = currentTime;
				frame.changedTransforms = new Dictionary<string, Film.TransformInfo>(actors.Count << 1);

				int changedCount = 0;
				foreach (var kv in actors)
				{
					Film.TransformInfo ti;
					ti = new Film.TransformInfo();

					Film.TransformInfo prevTi;
					bool hadLastFrame = lastFrames.TryGetValue(kv.Key, out prevTi);
					// The first captured frame ignores the ignore flags so every component starts
					// from the live transform.
					if (frameCount == 0)
					{
						ti.position = kv.Value.transform.position;
						ti.rotation = kv.Value.transform.rotation;
						ti.localScale = kv.Value.transform.localScale;
					}
					else
					{
						// Reusing the stored value for ignored components keeps them from
						// registering as a change.
						ti.position = kv.Value.ignorePosition && hadLastFrame ? prevTi.position : kv.Value.transform.position;
						ti.rotation = kv.Value.ignoreRotation && hadLastFrame ? prevTi.rotation : kv.Value.transform.rotation;
						ti.localScale = kv.Value.ignoreScale && hadLastFrame ? prevTi.localScale : kv.Value.transform.localScale;
					}
					// Once an actor has a stored value, it is added only if its transform differs
					// under TransformInfo's comparison, so frames are sparse.
					if (!recordAllFrames && lastFrames.Count > 0 && hadLastFrame)
					{
						if (prevTi != ti)
						{
							frame.changedTransforms.Add(kv.Key, ti);
							lastFrames[kv.Key] = ti;
							changedCount++;
						}
					}
					else
					{
						frame.changedTransforms.Add(kv.Key, ti);
						if (!lastFrames.ContainsKey(kv.Key))
						{
							lastFrames.Add(kv.Key, ti);
						}
						else
						{
							lastFrames[kv.Key] = ti;
						}
						changedCount++;
					}
				}
				// A tick where no actor changed adds no frame, so playback interpolates across
				// that gap.
				if (changedCount > 0) film.Expose(frame);
			}
			frameCount++;
		}
	}
}

/// <summary>
/// Holds frames in the order Expose added them; Evaluate binary-searches by time, so frames must be
/// exposed in ascending time.
/// </summary>
[Serializable]
public class Film
{
	[Serializable]
	public struct FrameInfo : IComparable<FrameInfo>
	{
		public float time;
		public Dictionary<string, TransformInfo> changedTransforms;

		/// <summary>
		/// Orders frames by time alone, which is what the binary search in Evaluate relies on.
		/// </summary>
		public int CompareTo(FrameInfo other)
		{
			return time.CompareTo(other.time);
		}
	}

    [Serializable]
    public struct TransformInfo
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 localScale;

        /// <summary>
        /// Equality uses Unity's Vector3 and Quaternion operators, which compare approximately, so
        /// tiny movements count as no change.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (TransformInfo)obj == this;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(TransformInfo a, TransformInfo b)
        {
            return a.position == b.position && a.rotation == b.rotation && a.localScale == b.localScale;
        }

        public static bool operator !=(TransformInfo a, TransformInfo b)
        {
            return a.position != b.position || a.rotation != b.rotation || a.localScale != b.localScale;
        }
    }

    public class FrameComparer : IComparer<FrameInfo>
    {
        public int Compare(FrameInfo x, FrameInfo y)
        {
            return x.CompareTo(y);
        }
    }

    List<FrameInfo> frames = new List<FrameInfo>();
    FrameComparer frameComparer = new FrameComparer();

    public int FrameCount
    {
        get { return frames.Count; }
    }

    public float Duration
    {
        get { return frames.Count > 0 ? frames[frames.Count - 1].time : 0; }
    }

    public FrameInfo GetFrame(int i)
    {
        // Out-of-range indexes clamp to the first or last frame.
        int searchIndex = Mathf.Clamp(i, 0, FrameCount - 1);
        return frames[searchIndex];
    }

    public void Expose(FrameInfo frame)
    {
        if (frames == null) frames = new List<FrameInfo>();
        frames.Add(frame);
    }

    public FrameInfo EvaluateInt(int time)
    {
        return frames[Mathf.Clamp(time, 0, frames.Count - 1)];
    }

    /// <summary>
    /// Returns the first or last frame outside the recorded range, otherwise blends the two frames
    /// around the time or picks the nearer one when lerp is false.
    /// </summary>
    public FrameInfo Evaluate(float time, bool lerp = true)
    {
        if (frames.Count == 0) return new FrameInfo();
		if (time >= frames[frames.Count - 1].time) return frames[frames.Count - 1];
		if (time <= frames[0].time) return frames[0];

		FrameInfo result;
		result = new FrameInfo();
		result.time = time;

		// With times 0, 1, 2 and time 1.5, the search returns ~2, so firstIndex is 1 and second is
		// frame 2; an exact match returns that frame's index.
		int searchResult = frames.BinarySearch(result, frameComparer);
		int firstIndex = searchResult < 0 ? ~searchResult - 1 : searchResult;
		var first = frames[firstIndex];
		var second = frames[firstIndex + 1];
		// For the example above factor is (1.5 - 1) / (2 - 1) = 0.5; equal times give 0 to avoid
		// dividing by zero.
		float factor = second.time > first.time ? (time - first.time) / (second.time - first.time) : 0f;

		if (lerp)
		{
			result.changedTransforms = new Dictionary<string, TransformInfo>(first.changedTransforms.Count << 1);
			// Only actors present in the earlier frame appear in the result, and those missing
			// from the later frame keep their earlier value unblended.
			foreach (var info in first.changedTransforms)
			{
				Film.TransformInfo ti;
				if (second.changedTransforms.TryGetValue(info.Key, out ti))
				{
					Film.TransformInfo lerpedInfo;
					lerpedInfo = new Film.TransformInfo();
					lerpedInfo.position = Vector3.Lerp(info.Value.position, ti.position, factor);
					lerpedInfo.rotation = Quaternion.Slerp(info.Value.rotation, ti.rotation, factor);
					lerpedInfo.localScale = Vector3.Lerp(info.Value.localScale, ti.localScale, factor);
					result.changedTransforms.Add(info.Key, lerpedInfo);
				}
				else
				{
					result.changedTransforms.Add(info.Key, info.Value);
				}
			}
			return result;
		}
		// Without blending, the frame closer in time is returned, with ties going to the later
		// one.
		return factor < 0.5f ? first : second;
    }
}
