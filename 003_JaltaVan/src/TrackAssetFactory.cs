/*
 * Hands out instances from a list of references in shuffled round-robin order. Each pass uses
 * every reference once and then reshuffles, and the longest load time is kept for callers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class TrackAssetFactory : IAssetFactory
{
	public class Reference
	{
		public float loadTime;
		public UnityEngine.Object reference;
	}
	
	Reference[] references;
	/// <summary>
	/// Starts at -1 so the first Create advances to index 0.
	/// </summary>
	int pos = -1;
	
	/// <summary>
	/// pLoadTimes needs at least as many entries as pReferences.
	/// </summary>
	public TrackAssetFactory(IList<UnityEngine.Object> pReferences, IList<float> pLoadTimes)
	{
		references = new Reference[pReferences.Count];
		MaxReferenceLoadTime = 0;
		for(int i = 0; i < pReferences.Count; i++)
		{
			references[i] = new Reference{loadTime = pLoadTimes[i], reference = pReferences[i]};
			if(MaxReferenceLoadTime < pLoadTimes[i])
				MaxReferenceLoadTime = pLoadTimes[i];
		}
		
		references.Shuffle();
	}
	
	public float MaxReferenceLoadTime{ get; private set; }
	
	public int referenceCount
	{ get { return references.Length; } }
	
	public UnityEngine.Object GetReference(int pRefIdx)
	{
		return references[pRefIdx].reference;
	}
		
	public AssetToken Create(IAssetTokenHandler pRequestingPool, int pInstanceId)
	{
		pos++;
		if(pos >= references.Length)
		{
			if(references.Length > 1)
			{
				// If the reshuffle puts the last pick first, it is swapped to the end so no
				// reference repeats back to back. For example, a pass ending on C reshuffled to
				// C,A,B becomes B,A,C.
				Reference lastPick = references[pos - 1];
				references.Shuffle();
				if(references[0] == lastPick)
				{
					// lol shuffle didn't work. Make sure the first and last item aren't the same.
					references[0] = references[references.Length-1];
					references[references.Length-1] = lastPick;
				}
			}
			pos = 0;
		}
		return AssetToken.InstantiateFromReference(pRequestingPool, references[pos].reference, pInstanceId);
	}
	
	

}
