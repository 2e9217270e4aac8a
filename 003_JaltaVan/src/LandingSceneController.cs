using System;
using UnityEngine;

public class LandingSceneController : MonoBehaviour
{

    // Proliferation of complex Awake/Start methods that need to inter-change should be exceptional

    public int preallocateMegabytes;

    [Header("~ Android Expansion OBB Setup~ ")]
    [Tooltip("List assets here that should be in the APK instead of the OBB. " +
             "This can ensure the OBB is as small as possible. \n" +
             "NOTE: No streaming assets allowed, they will stop it from building, this includes streaming audio.")]
    public UnityEngine.Object[] APKResources;
	
	[Header("-= Low-end Device Warning =-")]
	[SerializeField]
	private int m_MaxPopupDisplayCount = 0;
	[SerializeField]
	[Tooltip("System ram won't be as big as the ram size on the spec sheet, because some is taken up with graphics memory")]
    private int m_MinimumRamRequired = 0;
    [SerializeField]
    private GameObject m_PotatoPopup = null;
	
	public int raceTrackSceneIndex = 1;

    private void Awake()
    {
        // Prealloc mono heap size to avoid drop of performance
        if(preallocateMegabytes > 0)
        {
            PreallocateMonoHeap();
        }

    }
    
    private void PreallocateMonoHeap()
    {
        int monoHeapSize = (int)Profiler.GetMonoHeapSize();

        //NOTE: Orange and Pink kit demonstrated a crash where we attempted to allocate 2gb,
        // but this would appear to be caused by a signed/unsigned casting bug in Unity that was fixed in 5.2.1.
        int targetMonoHeapSize = preallocateMegabytes * 1024 * 1024;

        int preallocAmount = targetMonoHeapSize - monoHeapSize;
        if(preallocAmount > 0)
        {
            byte[] tempToForceHeapSizeAlloc = new byte[preallocAmount];
            tempToForceHeapSizeAlloc = null;

            int resultingHeap = (int)Profiler.GetMonoHeapSize();
            
            Debug.Log("[LandingScene] Preallocating mono heap to Target Size: " + formatMegabytes(targetMonoHeapSize) +
                "\n Before:" + formatMegabytes(monoHeapSize) +
                "\n Delta:" + formatMegabytes(preallocAmount) +
                "\n Resulting: " + formatMegabytes(resultingHeap) +
                "\n Error:" + formatMegabytes(resultingHeap - targetMonoHeapSize));

            System.GC.Collect();
        }
        else
        {
            Debug.LogWarning("[LandingScene] Skipped Preallocating mono heap to Target Size: " + formatMegabytes(targetMonoHeapSize) + " as it was already: " + formatMegabytes(monoHeapSize) + ". Preallocation size may need to be increased for this platform?");
        }

    }

    private string formatMegabytes(int pBytes)
    {
        return (((float)pBytes)/1024/1024).ToString("f2") + "mb";
    }

    // Use this for initialization
    void Start()
    {
        LoadNextLevel();
    }

    public void OnPotatoDevicePopupDismissed()
    {
        m_PotatoPopup.SetActive(false);
        Invoke("LoadNextLevel", 0.5f);
    }

    //==================================================

    private void LoadNextLevel()
    {
        Application.LoadLevel(raceTrackSceneIndex);
    }

}
