/*
 * Keeps the gift passed to SetData in a static field shared by every instance, then builds a PNG
 * file name from its file_name when item_kind is "1" or "2".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using UnityEngine;
using UnityEngine.UI;

public class GiftListNode : MonoBehaviour
{
    public Image IconImg;

    /// <summary>
    /// Static, so each SetData call replaces the one gift seen by all GiftListNode instances.
    /// </summary>
    public static TPrezent prezents;

    public void SetData(int index, TPrezent prezents_, Api.ResRequest resR)
    {       
        prezents = prezents_;

        // CompareTo returns 0 only when item_kind matches "2"; any other kind besides "1" falls
        // through both branches.
        if (prezents.item_kind.CompareTo("2") == 0)
        {
            string fileName = prezents.file_name + ".png";
        }
        else if (prezents.item_kind.CompareTo("1") == 0)
        {
            string fileName = prezents.file_name + ".png";
        }
    }

    IEnumerator ShowNode()
    {
        // Pauses for 0.01 seconds and then the coroutine ends.
        yield return new WaitForSeconds(0.01f);
    }

    void ErrProgress()
    {
    }

}
