/*
 * Decides which footer screen Mypage opens on, from the tutorial state and static flags that other
 * screens set before loading it. An unfinished tutorial (state "0") opens the chara profile or
 * story, depending on FinishPrologue. States "1" and "2" open the first Mypage screen. After the
 * tutorial, a pending story episode comes first, then the reminder flags in the order gacha,
 * special sale, story. Each flag is reset before use, so each reminder fires only once.
 */
using UnityEngine;

public class MypageActiveController : MonoBehaviour {

  public static MypageActiveController Instance;

  public static bool toShowGacha = false;

  public static bool toShopSpecial = false; //ショップ特別販売リマインドフラグ
  public static bool toShowStory = false; //キャラストーリーリマインドフラグ

  public static bool FinishPrologue = true;

  /// <summary>
  /// Only the first instance is kept. A later one leaves Instance unchanged.
  /// </summary>
  void Awake()
  {
    if (Instance == null)
    {
      Instance = this;
    }
  }

  void Start()
  {
    TransitionControl();
  }
    
  void TransitionControl()
  {
    if(Me.instance.getIsTutoFinish().Equals("0"))
    {
      FooterController.instance.setPatern(true, false, false, false, false, false);
      if(FinishPrologue)
        FooterController.instance.activeCharaProfile();
      else
        FooterController.instance.activeCharaStory();
    }
    else if (Me.instance.getIsTutoFinish().Equals("1") || Me.instance.getIsTutoFinish().Equals("2"))
    {
      FooterController.instance.activeMypageFirst();
    }
    else if (Me.instance.isFinishTutorial())
    {
      // A pending story episode takes priority over all the reminder flags.
      if(CharaStoryController.EpisodeIdFromStory != null)
      {
        FooterController.instance.activeCharaStory();
      }
      else
      //キャラガチャリマインドチェック
      if (toShowGacha)
      {
          toShowGacha = false;
          FooterController.instance.activeGacha();
      }
      else if (toShopSpecial)
      {
          toShopSpecial = false;
          FooterController.instance.activeMypageFirst();
          CommonMenuPopupAdapter.instance.ShowSpecialSalePopup();
      }
      else if (toShowStory)
      {
          toShowStory = false;
          // The story reminder sets the previous chara id to "6" before opening the story.
          Me.instance.setPreCharaId("6");
          FooterController.instance.activeCharaStory();
      }
      else
      {
          FooterController.instance.activeMypageFirst();
      }
    }
  }
}
