/*
 * Accumulates the frame time of an active run into runTime: the handlers that Start subscribes to
 * GameController's run events set the flag that Update checks every frame, and the reset event
 * zeroes the total.
 */
using UnityEngine;

public class StatsController : SingletonMonoBehaviour<StatsController>
{
    private bool isRunning;

    [Header("Stats")]
    [SerializeField]
    private float _runTime;
    public float runTime { get { return _runTime; } }

    void Start()
    {
        GameController.Instance.OnRunWillStart += this.OnRunWillStart;
        GameController.Instance.OnRunWillEnd += this.OnRunWillEnd;
        GameController.Instance.OnRunWillReset += this.OnRunReset;
    }

    void Update()
    {
        if(isRunning)
            _runTime += Time.deltaTime;
    }

    private void OnRunWillStart(ResourceMan.Context pTheme)
    {
        isRunning = true;
    }

    private void OnRunWillEnd()
    {
        isRunning = false;
    }

    private void OnRunReset()
    {
        _runTime = 0;
    }
}
