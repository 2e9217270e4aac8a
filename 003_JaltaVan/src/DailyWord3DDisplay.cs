/*
 * Builds a word from one TextMesh per letter under this transform. It makes a background letter
 * for every character, and a foreground letter, moved m_FGOffset along local -z, for each of the
 * first m_WordProgress characters. SetWord and SetWordProgress flag a rebuild only when their
 * value changes, and Update does the rebuild, so calling them every frame with the same values
 * only costs a compare. Rebuild clears all children, creates the letters, measures each width with
 * LocalBounds and lays the letters out left to right, centred on the origin. ExecuteInEditMode
 * also runs this in the editor, where DestroyImmediate replaces Destroy.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DailyWord3DDisplay : MonoBehaviour
{
	//------------------------------------------------------
	[SerializeField] private string m_Word;
	/// <summary>
	/// Count of leading letters shown in the foreground colour; Rebuild clamps it to 0..word
	/// length.
	/// </summary>
	[SerializeField] private int m_WordProgress;
	[SerializeField] private Font m_Font;
	[SerializeField] private Material m_Material;
	[SerializeField] private Color m_FGColor = Color.black;
	[SerializeField] private Color m_BGColor = Color.white;
	[SerializeField] private float m_FGOffset = 0.1f;
	[SerializeField] private float m_CharacterSize;
	[SerializeField] private int m_FontSize;
	[SerializeField] private TextAlignment m_Alignment;
	[SerializeField] private TextAnchor m_Anchor;

	private TextMesh[] m_BackgroundLetters;
	private TextMesh[] m_ForegroundLetters;
	/// <summary>
	/// Set by the two setters when a value changes and cleared by Update after Rebuild runs.
	/// </summary>
	private bool m_Rebuild;

	//------------------------------------------------------
	public void SetWord(string lWord) 
	{
		if(m_Word != lWord) {
			m_Rebuild = true;
		}
		m_Word=lWord;
	}

	//------------------------------------------------------
	public void SetWordProgress(int lProgress) 
	{
		if(m_WordProgress != lProgress) {
			m_Rebuild = true;
		}
		m_WordProgress = lProgress;
	}

	//------------------------------------------------------
	private void Update()
	{
		if(m_Rebuild) {
			Rebuild();
			m_Rebuild = false;
		}

	}

	//------------------------------------------------------
	private void DestroyText(TextMesh[] lLetters)
	{
		if(lLetters != null) {
			for(int i = 0; i < lLetters.Length; i++) {
				if(lLetters[i] != null) {
					// Destroy is deferred in play mode; outside play mode Unity requires
					// DestroyImmediate.
					if(Application.isPlaying) {				
						Destroy(lLetters[i].gameObject);
					} else {
						DestroyImmediate(lLetters[i].gameObject);
					}
				}
				lLetters[i]=null;
			}
		}
	}

	//------------------------------------------------------
	private float TextLength(TextMesh[] lLetters)
	{
		float length = 0.0f;
		// Sums the letter widths; an empty word gives 0.
		for(int i = 0; i < lLetters.Length;i++) {
			Bounds b = LocalBounds(lLetters[i]);
			length += b.size.x;
		}
		return length;
	}

	//------------------------------------------------------
	public Bounds LocalBounds(TextMesh pTarget)
	{
	    // The text is moved to the origin with no rotation while the renderer's bounds are read,
	    // so their width is taken along the text's own x axis. Parent, position and rotation are
	    // then put back.
	    var parent = pTarget.transform.parent;
	    var pos = pTarget.transform.position;
	    var rot = pTarget.transform.rotation;
	
	    pTarget.transform.parent = null;
	    pTarget.transform.position = Vector3.zero;
	    pTarget.transform.rotation = Quaternion.identity;
	 
	    var meshRenderer = pTarget.GetComponent<MeshRenderer>();
		var b = meshRenderer.bounds;
	
	    pTarget.transform.parent = parent;
	    pTarget.transform.position = pos;
	    pTarget.transform.rotation = rot; 
	
	    return b;
	}

    //------------------------------------------------------   
    public void Clear()
    { 
		DestroyText( m_BackgroundLetters);
		m_BackgroundLetters = null;
		DestroyText( m_ForegroundLetters);
		m_ForegroundLetters = null;

		// Make sure no children are left over.
		int childCount = transform.childCount;
		// Counts down from the last child, so immediate removal in edit mode doesn't shift the
		// indices still to be visited.
		while(--childCount >= 0) {
			var child = transform.GetChild(childCount).gameObject;
			if(Application.isPlaying) {
				Destroy(child);
			} else {
				DestroyImmediate(child);
			}
		}
    }

	//------------------------------------------------------
	private TextMesh CreateTextMesh(string lName, char lLetter)
	{
		var textMesh = new GameObject(lName+": "+lLetter).AddComponent<TextMesh>();
		textMesh.transform.parent = transform;
		textMesh.GetComponent<MeshRenderer>().material = m_Material;
		// Adding the char to an empty string turns it into a one-character string.
		textMesh.text = string.Empty+lLetter;
		textMesh.color = m_BGColor;
		textMesh.anchor = m_Anchor;
		textMesh.alignment = m_Alignment;
		textMesh.characterSize = m_CharacterSize;
		textMesh.fontSize = m_FontSize;
		textMesh.font = m_Font;
		return textMesh;	
	}

    //------------------------------------------------------       
    [ContextMenu("Rebuild Text")]
    public void Rebuild()
    {
		Clear();
		// Clamping keeps the foreground array within the word, e.g. progress 7 on a 5-letter word
		// becomes 5.
		m_WordProgress = Mathf.Clamp(m_WordProgress, 0, m_Word.Length);

		m_BackgroundLetters = new TextMesh[m_Word.Length];
		m_ForegroundLetters = new TextMesh[m_WordProgress];

		for(int i =0; i< m_Word.Length; i++) {
			var textMesh = CreateTextMesh("BG", m_Word[i]);
			m_BackgroundLetters[i]= textMesh;   
		}

		for(int i = 0; i < m_WordProgress; i++) {   
			var textMesh = CreateTextMesh("FG", m_Word[i]);
			textMesh.color = m_FGColor;
			m_ForegroundLetters[i] = textMesh;		
		}

		// Measure the backgournd letter length so we know the offset we position all the letters from.
		float backgroundLength = TextLength(m_BackgroundLetters); 
		// Starting at minus half the total width centres the word: widths summing to 4 place the
		// first letter at x = -2 and end the last at +2.
		float progressiveLength = backgroundLength*-0.5f;
		for(int i = 0; i < m_BackgroundLetters.Length; i++) {
			m_BackgroundLetters[i].transform.localPosition = new Vector3(progressiveLength, 0.0f, 0.0f);
			m_BackgroundLetters[i].transform.localRotation = Quaternion.identity;
	
			// If we dont use local size we end up with a progressive offset due to scaling.
			// The progressive scale hacks the length of the word and kind starts pushing letters off the word.
			Bounds localSize = LocalBounds(m_BackgroundLetters[i]);

			progressiveLength += localSize.size.x;	

			// Background letters that have a foreground letter are hidden: with progress 2,
			// indices 0 and 1 are disabled.
			m_BackgroundLetters[i].gameObject.SetActive(i >= m_WordProgress);
		}

		// We need to start from the center again for the foreground letters.
		progressiveLength = backgroundLength*-0.5f;
		for(int i =0; i < m_ForegroundLetters.Length; i++) {
			// Foreground letters use the same characters and settings as the background ones, so
			// their widths match and each lands over the letter it hides.
			m_ForegroundLetters[i].transform.localPosition = new Vector3(progressiveLength, 0.0f, -m_FGOffset);
			m_ForegroundLetters[i].transform.localRotation = Quaternion.identity;
			Bounds localSize = LocalBounds(m_ForegroundLetters[i]);
			progressiveLength += localSize.size.x;
		}
    }
}
