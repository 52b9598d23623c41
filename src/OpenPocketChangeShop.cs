/*
 * Opens the PocketChange shop on click, only in either lite build.
 */
using UnityEngine;

public class OpenPocketChangeShop : MonoBehaviour
{
    private void OnClick()
    {
        if (Util.IsTHDLite == true || Util.IsStandardLite == true)
        {
            PocketChangeAndroid.OpenShop();
        }
    }
}
