/*
 * Keeps a fixed pool of LaneChaser instances created at Start, each parented under this object and
 * stored inactive on a stack. NewBasher pops one, places it at the given collider's position, and
 * activates it. It returns false when none are free. Chasers come back through Push, and
 * HugoController is told once every instance is back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LaneChaserManager : MonoBehaviour
{
	public GameObject m_BasherPrefab;
	public int m_PoolSize = 2;
	public AnimationCurve m_InCurve;



	private Stack<LaneChaser> m_BasherStack;

	void Start()
	{
		m_BasherStack = new Stack<LaneChaser>();
		LaneChaser lBasher;
		GameObject lGo;
		for(int i = 0; i < m_PoolSize; ++i)
		{
			lGo = Instantiate(m_BasherPrefab) as GameObject;
			Generic.ObjectAttach(lGo.transform, transform);
			lBasher = lGo.GetComponent<LaneChaser>();
			lBasher.Manager = this;
			Push(lBasher, lGo);
		}
	}

	public void Push(LaneChaser lBasher, GameObject lGo)
	{
		if(!m_BasherStack.Contains(lBasher))
		{
			lGo.SetActive(false);		// * Turn off to make sure it starts afresh (disable in case of exception)
			m_BasherStack.Push(lBasher);
			// Also fires during Start when the last new instance is pushed.
			if(m_BasherStack.Count == m_PoolSize)
				HugoController.Instance.EndBasher();
		}
	}

	public bool NewBasher(Collider lCollider)
	{
		if(m_BasherStack.Count > 0)
		{
			// * There is a Basher
			LaneChaser lBasher = m_BasherStack.Pop();

			// * Find Start Position
			Vector3 lPosition = lCollider.transform.position;
			lPosition.y = 0.0f;
			// Names ending in "L" or "R" shift the start one lane width left or right.
			if(lCollider.name.EndsWith("L"))
				lPosition.x -= HugoController.Instance.LaneWidth;
			else if(lCollider.name.EndsWith("R"))
				lPosition.x += HugoController.Instance.LaneWidth;
			lBasher.transform.position = lPosition;

			// * Start Basher
			lBasher.gameObject.SetActive(true);

			return true;
		}
		return false;
	}

	public void PushAll()
	{
		if(m_BasherStack.Count < m_PoolSize)
		{
			// Calls End on this object and its children; End skips inactive chasers, so only those
			// in play return.
			BroadcastMessage("End");
		}
	}
}
