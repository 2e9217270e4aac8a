/*
 * Calls System.GC.Collect every collectionFrames frames while the GameController isn't loading. It
 * also registers three MoonBug entries whose callbacks cycle the frame interval, the generation
 * and the collection mode. Each callback removes and re-adds all three entries, so their labels
 * show the current values.
 */
using UnityEngine;

public class GarbageCollector : SingletonMonoBehaviour<GarbageCollector> {
	
	//-------------------------------------------------
	// Max enum index+1 :(
	private const int kMaxGeneration = 3;
	//-------------------------------------------------
	public System.GCCollectionMode collectionMode = System.GCCollectionMode.Default;
	public int collectionFrames = 5;
	public int generation=kMaxGeneration;
	private int m_FrameFunc = -1;
	private int m_GenerationFunc = -1;
	private int m_CollectionModeFunc = -1;
	
	private void Start() {
		//Set generation to a valid option...
		generation = generation % kMaxGeneration;
		UpdateMoonbug();
	}

	private void UpdateMoonbug()
	{
		// -1 means no entry yet; removing the old entry before adding keeps one entry per setting.
		if(m_FrameFunc != -1) {
			MoonBug.RemoveFunction(m_FrameFunc);
		}
		m_FrameFunc = MoonBug.AddFunction(-1, "GC Frames: "+collectionFrames, ChangeFramesCallback);
		if(m_GenerationFunc != -1) {
			MoonBug.RemoveFunction(m_GenerationFunc);
		}
		m_GenerationFunc = MoonBug.AddFunction(-1, "GC Generation: "+generation, ChangeGenerationCallback);
		if(m_CollectionModeFunc != -1) {
			MoonBug.RemoveFunction(m_CollectionModeFunc);
		}
		m_CollectionModeFunc = MoonBug.AddFunction(-1, "GC Mode: "+collectionMode, ChangeModeCallback);
	}

	private void ChangeModeCallback() {
		// Cycles Default, Forced, Optimized and back to Default.
		collectionMode = (System.GCCollectionMode)(((int)collectionMode+1)%kMaxGeneration);
		UpdateMoonbug();
	}
	
	private void ChangeGenerationCallback() {
		generation = (generation+1)%kMaxGeneration;
		UpdateMoonbug();
	}
	
	/// <summary>
	/// Steps down by 5 above 20, otherwise by 1; going below 0 wraps to 60 (0 becomes -1, then 60).
	/// At 0, Update does not collect.
	/// </summary>
	private void ChangeFramesCallback() {
		if(collectionFrames>20) {
			collectionFrames -= 5;
		} else {
			collectionFrames -= 1;
		}
		
		if(collectionFrames<0) {
			collectionFrames = 60;
		}
		UpdateMoonbug();
	}
	
 	private void Update() {
		if(!SingletonMonoBehaviour<GameController>.Instance.isLoading) {
			// With an interval of 5, collection runs on frames 5, 10, 15 and so on.
			if(collectionFrames>0 && (Time.frameCount%collectionFrames==0)) {
				System.GC.Collect(generation, collectionMode);
			}
		}
	}
}
