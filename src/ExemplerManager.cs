using UnityEngine;
using UnityEngine.UI;

public class ExemplerManager : MonoBehaviour {
    private static ExemplerManager instance = null;
    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static ExemplerManager Instance{
        get{
            return instance;
        }
    }
    /// <summary>
    /// Gets the exempler.
    /// </summary>
    /// <value>The exempler.</value>
    public string Exempler{
        get{
            // Reads the label of the child Select last marked, so before Start runs this returns
            // the first child's text.
            var l_Child = this.transform.GetChild (m_SelectedIndex);
            var l_Text = l_Child.GetComponentInChildren<Text> (); 
            return l_Text.text;
        }
    }

    /// <summary>
    /// Index among this transform's children, set only by Select; OnClick also uses it to pick the
    /// clip from m_AudioClips.
    /// </summary>
    int m_SelectedIndex ;

    AudioSource m_AudioSource ;

    public AudioClip[] m_AudioClips ;

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake(){
        // Set in Awake so other scripts' Start methods can already reach Instance; a later
        // ExemplerManager replaces the reference.
        ExemplerManager.instance = this;   
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start () {
        m_AudioSource = this.GetComponent<AudioSource>();
        Select(0);
    }

    void Select(int i){
        m_SelectedIndex = i;
        // Every child is recolored, so only the selected child keeps the highlight; each child
        // needs an Image component.
        for (int l_I = 0,l_Len = this.transform.childCount; l_I < l_Len; l_I++) {
            var l_Child = this.transform.GetChild(l_I);
            var l_Image = l_Child.GetComponent<Image>();
            if (l_I == m_SelectedIndex) {
                l_Image.color = new Color(0.2627f, 0.9843f, 0.0784f);
            } else {
                l_Image.color = Color.white;
            }
        }

    }

    /// <summary>
    /// Raises the click event.
    /// </summary>
    /// <param name="go">Go.</param>
    public void OnClick(GameObject go){
        // If go is not a direct child, the index stays 0, so the first child is selected and the
        // first clip plays.
        int l_SelectIndex = 0;
        for (int l_I = 0, l_Len = this.transform.childCount; l_I < l_Len; l_I++){
            var l_Child = this.transform.GetChild(l_I);
            if (l_Child.gameObject == go) {
                l_SelectIndex = l_I;
                break;
            }
        }

        // With 3 clips, clicking the fourth child selects it but plays nothing.
        if (l_SelectIndex >= 0 && l_SelectIndex < m_AudioClips.Length) {
            m_AudioSource.clip = m_AudioClips[l_SelectIndex];
            m_AudioSource.Play();
        }
        Select(l_SelectIndex);
    }
}
