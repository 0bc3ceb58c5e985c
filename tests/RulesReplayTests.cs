/*
 * Exercises the replay code in three parts. A ReplayRecorder captures two actors into a Film,
 * exports it to JSON, imports it back and plays it onto fresh transforms. A Film built by hand
 * checks how Evaluate interpolates between frames. CopyEncoder output is inflated with
 * DeflateStream to show its stored blocks decode. Frame and X build and read frames where only the
 * x of each actor varies, and Inflate decodes just the bytes the encoder reported as written.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MiniJSON;
using Unity.IO.Compression;
using UnityEngine;
using Xunit;

// Rules of ReplayRecorder (record, JSON export/import, playback), Film.Evaluate and CopyEncoder.
public class RulesReplayTests
{
    [Fact]
    public void RecorderKeepsChangedFramesAndRoundTripsThemThroughJson()
    {
        ReplayRecorder recorder = new GameObject("rules.recorder").AddComponent<ReplayRecorder>();
        Transform a = new GameObject("rules.a").transform, b = new GameObject("rules.b").transform;
        b.position = new Vector3(5f, 0f, 0f);
        recorder.AddActor("a", a);
        // b is added with ignorePosition, so its position is recorded on the first capture only
        // and its later moves must not make frames count as changed.
        recorder.AddActor("b", b, ignorePosition: true);
        recorder.frameSkipCount = 1;                    // keeps every second capture
        recorder.StartRecording();
        // The distances serve as frame times. With every second capture kept, the captures at 0,
        // 10, 20 and 30 are examined, and a's z there (0, 10, 10, 30) decides which survive.
        float[] distances = { 0f, 5f, 10f, 15f, 20f, 25f, 30f, 35f };
        float[] aZ = { 0f, 99f, 10f, 99f, 10f, 99f, 30f, 99f };  // 99 only on skipped captures
        for (int i = 0; i < distances.Length; i++)
        {
            recorder.distance = distances[i];
            a.position = new Vector3(0f, 0f, aZ[i]);
            b.position = new Vector3(5f + i, 0f, 0f);   // ignored after the first capture
            recorder.CaptureFrame(false);
        }
        Film film = recorder.StopRecording();
        recorder.CaptureFrame(false);                   // stopped: nothing more is recorded

        // Kept: 0 (both actors), 10 (a moved), 30 (a moved); 20 had no change.
        Assert.Equal(3, film.FrameCount);
        // Each frame's time is the recorder's distance at capture, not a capture index.
        Assert.Equal(new[] { 0f, 10f, 30f }, Enumerable.Range(0, 3).Select(i => film.GetFrame(i).time));
        // Frame 1 lists a alone, because b's moves are ignored and each frame stores only the
        // transforms that changed.
        Assert.Equal(new[] { "a" }, film.GetFrame(1).changedTransforms.Keys);

        string json = recorder.ExportFilmAsJSON(film);
        List<object> exported = (List<object>)Json.Deserialize(json);
        // The last element of the exported array names the actors in the order they were added.
        // Frames refer to actors by their index in this list, as strings.
        Assert.Equal(new object[] { "a", "b" }, (List<object>)exported[3]);
        // Frame 1 is a [time, map] pair. Its map is keyed by actor index, and "0" is a.
        Dictionary<string, object> movedA = (Dictionary<string, object>)((Dictionary<string, object>)((List<object>)exported[1])[1])["0"];
        Assert.Equal(new[] { "z" }, movedA.Keys);        // only the changed field after the first frame

        Film imported = recorder.ImportFilmFromJSON(json);
        Assert.Equal(3, imported.FrameCount);
        // Although frame 1 exported only z, the imported TransformInfo has a full pose, with scale
        // and rotation matching frame 0.
        Film.TransformInfo a1 = imported.GetFrame(1).changedTransforms["a"];
        Assert.Equal(new Vector3(0f, 0f, 10f), a1.position);
        Assert.Equal(Vector3.one, a1.localScale);
        Assert.Equal(Quaternion.identity, a1.rotation);
        // Whole values written as integers read as the same numbers.
        Film whole = recorder.ImportFilmFromJSON("[[0,{\"0\":{\"x\":0,\"y\":0,\"z\":0,\"a\":0,\"b\":0,\"c\":0,\"d\":1,\"i\":1,\"j\":1,\"k\":1}}],"
            + "[10,{\"0\":{\"z\":10}}],[\"a\"]]");
        Assert.Equal(10f, whole.GetFrame(1).time);
        Assert.Equal(new Vector3(0f, 0f, 10f), whole.GetFrame(1).changedTransforms["a"].position);
        Assert.Equal(Vector3.one, whole.GetFrame(1).changedTransforms["a"].localScale);

        Transform pa = new GameObject("rules.pa").transform, pb = new GameObject("rules.pb").transform;
        recorder.AddPlaybackActor("a", pa);
        recorder.AddPlaybackActor("b", pb, ignorePosition: true);
        // Time 5 falls between the frames at 0 and 10, so a's z lerps from 0 to 10 and gives 5.
        // The displacement (1,0,0) is subtracted, giving x = -1.
        recorder.PlayAt(imported, 5f, new Vector3(1f, 0f, 0f));
        Assert.Equal(new Vector3(-1f, 0f, 5f), pa.position);  // halfway, minus the displacement
        // pb ignores position, so it stays at the origin where it was created even though b was
        // recorded at x = 5.
        Assert.Equal(Vector3.zero, pb.position);

        // Destroys every object this test created so none of them linger in the scene for later
        // tests.
        foreach (Transform t in new[] { recorder.transform, a, b, pa, pb })
        {
            Object.DestroyImmediate(t.gameObject);
        }
    }

    /// <summary>
    /// Builds a frame whose actors sit at (x, 0, 0) with identity rotation and unit scale, so x is
    /// the only value that interpolation can change.
    /// </summary>
    static Film.FrameInfo Frame(float time, params (string name, float x)[] actors)
    {
        Film.FrameInfo frame = new Film.FrameInfo { time = time, changedTransforms = new Dictionary<string, Film.TransformInfo>() };
        foreach ((string name, float x) in actors)
        {
            frame.changedTransforms.Add(name, new Film.TransformInfo { position = new Vector3(x, 0f, 0f), rotation = Quaternion.identity, localScale = Vector3.one });
        }
        return frame;
    }

    static float X(Film.FrameInfo frame, string name)
    {
        return frame.changedTransforms[name].position.x;
    }

    [Fact]
    public void FilmEvaluateInterpolatesBetweenBracketingFrames()
    {
        Film film = new Film();
        film.Expose(Frame(0f, ("a", 0f), ("b", 7f)));
        film.Expose(Frame(10f, ("a", 100f), ("c", 1f)));
        film.Expose(Frame(20f, ("a", 300f)));

        // 12 lies between the frames at 10 and 20, at a fraction of 0.2, so a's x is 100 + 0.2 ×
        // (300 − 100) = 140. At 5, a goes halfway from 0 to 100, giving 50.
        Film.FrameInfo at12 = film.Evaluate(12f);
        Assert.Equal(12f, at12.time);
        Assert.Equal(140f, X(at12, "a"), 3);
        Assert.Equal(1f, X(at12, "c"));                   // missing later: keeps its pose
        Film.FrameInfo at5 = film.Evaluate(5f);
        Assert.Equal(50f, X(at5, "a"), 3);
        Assert.Equal(7f, X(at5, "b"));
        Assert.False(at5.changedTransforms.ContainsKey("c")); // only in the later frame: left out
        Assert.Equal(100f, X(film.Evaluate(10f), "a"));    // exact hit
        Assert.Equal(0f, X(film.Evaluate(-3f), "a"));      // clamped to the ends
        Assert.Equal(300f, X(film.Evaluate(50f), "a"));
        // At 14 the frame at 10 is 4 away and the frame at 20 is 6 away, so 10 is chosen. At 16
        // the distances are reversed and 20 is chosen.
        Assert.Equal(10f, film.Evaluate(14f, lerp: false).time);  // nearer frame without lerp
        Assert.Equal(20f, film.Evaluate(16f, lerp: false).time);
    }

    /// <summary>
    /// Decodes only the first count bytes as raw deflate, so the unused tail of the encoder's
    /// buffer is never read.
    /// </summary>
    static byte[] Inflate(byte[] data, int count)
    {
        using (DeflateStream deflate = new DeflateStream(new MemoryStream(data, 0, count), CompressionMode.Decompress))
        using (MemoryStream result = new MemoryStream())
        {
            deflate.CopyTo(result);
            return result.ToArray();
        }
    }

    [Fact]
    public void CopyEncoderWritesStoredBlocksThatInflate()
    {
        CopyEncoder encoder = new CopyEncoder();
        OutputBuffer output = new OutputBuffer();
        byte[] hello = System.Text.Encoding.ASCII.GetBytes("hello");
        byte[] first = new byte[64];
        output.UpdateBuffer(first);
        encoder.GetBlock(new DeflateInput { Buffer = hello, Count = 5 }, output, true);
        // One header byte, the 2-byte LEN and the 2-byte NLEN, plus the 5 data bytes, make 10
        // bytes.
        Assert.Equal(10, output.BytesWritten);
        // Header byte (final, stored), LEN 5, NLEN ~5, then the bytes.
        Assert.Equal(new byte[] { 1, 5, 0, 0xFA, 0xFF, 104, 101, 108, 108, 111 }, first.Take(10));
        Assert.Equal(hello, Inflate(first, 10));
        byte[] big = new byte[70000];
        new System.Random(3).NextBytes(big);
        byte[] buffer = new byte[0x20000];
        output.UpdateBuffer(buffer);
        DeflateInput input = new DeflateInput { Buffer = big, Count = big.Length };
        // A non-final call writes one full block and lowers input.Count by the bytes it took,
        // leaving 70000 − 65531 = 4469.
        encoder.GetBlock(input, output, false);
        Assert.Equal(70000 - 0xfffb, input.Count);       // a block holds at most 0xfffb bytes
        encoder.GetBlock(input, output, true);
        Assert.Equal(0, input.Count);
        // Inflating both blocks together yields all 70000 bytes, so the first block was not marked
        // final.
        Assert.Equal(big, Inflate(buffer, output.BytesWritten));

        byte[] small = new byte[20];
        output.UpdateBuffer(small);
        // Only the first 100 bytes of big are offered, which is more than the 20-byte output can
        // hold.
        input = new DeflateInput { Buffer = big, Count = 100 };
        encoder.GetBlock(input, output, true);
        Assert.Equal(86, input.Count);                   // 20 - 5 padding - 1 for pending bits
        Assert.Equal(big.Take(14), Inflate(small, output.BytesWritten));
    }
}
