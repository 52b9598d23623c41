/*
 * Fills the target scroll list with the item set that matches the build variant, choosing once in
 * Awake.
 */
using UnityEngine;

public class UIListSwapper : MonoBehaviour
{
    public UIScrollList m_TargetScrollList;
    public GameObject[] m_THDFullSceneItems;
    public GameObject[] m_THDLiteSceneItems;
    public GameObject[] m_StandardFullSceneItems;
    public GameObject[] m_StandardLiteSceneItems;

    private void Awake()
    {
        if (m_TargetScrollList != null)
        {
            // The first true flag in this order wins. If none is true, an error is logged and the
            // list keeps its existing items.
            if(Util.IsTHDFull)
                m_TargetScrollList.sceneItems = m_THDFullSceneItems;
            else if(Util.IsTHDLite)
                m_TargetScrollList.sceneItems = m_THDLiteSceneItems;
            else if(Util.IsStandardFull)
                m_TargetScrollList.sceneItems = m_StandardFullSceneItems;
            else if(Util.IsStandardLite)
                m_TargetScrollList.sceneItems = m_StandardLiteSceneItems;
            else
                Debug.LogError("Error - build is just wrong - Not THD or non-THD, not lite or full!");
        }
    }
}
