/*
 * Drives a popup where the player picks how many candies to use and sees the resulting lovers
 * points before anything is spent. Each time the popup is shown, Init resets the preview, rewires
 * the five buttons and fades the popup in, then fills the current heart gauge. Each button handler
 * changes the count text and the shared offset PreAddLoversPoint. It then animates the add gauge
 * and the points label from the old total to the new one through DoLerpFillAmount and
 * DoLerpNumber. OK passes the count to a confirmation popup, and every handler first closes this
 * popup when the player holds no candy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class UseCandyPopup : MonoBehaviour {

	public Text UseCandyCandyCount;
	public Text UseCandyLoversCount;
	/// <summary>
	/// The add-count label holds the picked number as plain digits, and every handler reads it back
	/// with int.Parse, so this text is the popup's only record of the count.
	/// </summary>
	public Text UseCandyAddCount;

	public Button UseCandyRemoveBtn;
	public Button UseCandyAddBtn;
	public Button UseCandyResetBtn;
	public Button UseCandyAllBtn;
	public Button UseCandyOkBtn;

	public Image UseCandyHeartNow;
	public Image UseCandyHeartAdd;

	/// <summary>
	/// Each handler keeps this equal to the shown count times CandyLoversPointUpCount, and the
	/// previewed total is the current point plus this value.
	/// </summary>
	private int PreAddLoversPoint = 0;
	private Api.TItemAPI tItem;

	/// <summary>
	/// 一個アップしたときの増加量
	/// </summary>
	private int CandyLoversPointUpCount = 10;

	/// <summary>
	/// One parameterless callback type per animation helper; each helper skips a null callback.
	/// </summary>
	public delegate void Action();
	public delegate void HeartAction();
	public delegate void NumberAction();

	/// <summary>
	/// Raises the enable event.
	/// </summary>
	void OnEnable() {
		// Runs on every showing, so each opening starts from a count of zero.
		Init();
	}

	/// <summary>
	/// ポップアップの表示内容とボタンを初期化する
	/// </summary>
	private void Init() {
		//ポップアップが開いたときの前回マジックPt = 0
		PreAddLoversPoint = 0;
		//現在のLv / 必要なLv
		UseCandyLoversCount.text = Chara.instance.getNowPoint() + " / " + Chara.instance.getNecessaryPoint();
		//キャンディの所持数を取得して表示
		UseCandyCandyCount.text = "所持数 : " + Me.instance.getCandy();
		UseCandyAddCount.text = "0";

		// Both gauges start empty; the current gauge is filled only after the open animation
		// finishes.
		UseCandyHeartNow.fillAmount = 0;
		UseCandyHeartAdd.fillAmount = 0;

		// リスナー解除
		UseCandyAddBtn.onClick.RemoveAllListeners();
		// Init runs on every OnEnable, so clearing first stops each reopening from adding another
		// copy of every handler, which would make one click fire several times.
		UseCandyRemoveBtn.onClick.RemoveAllListeners();
		UseCandyAllBtn.onClick.RemoveAllListeners();
		UseCandyResetBtn.onClick.RemoveAllListeners();
		UseCandyOkBtn.onClick.RemoveAllListeners();

		// リスナー登録
		UseCandyAddBtn.onClick.AddListener(() => PlusAmount(UseCandyAddCount));
		UseCandyRemoveBtn.onClick.AddListener(() => MinusAmount(UseCandyAddCount));
		UseCandyAllBtn.onClick.AddListener(() => UseAllCandy(UseCandyAddCount));
		UseCandyResetBtn.onClick.AddListener(() => UseResetCandy(UseCandyAddCount));
		UseCandyOkBtn.onClick.AddListener(() => UseSelectedCandy(UseCandyAddCount, this.gameObject));
		// フェードと拡大アニメーション開始
		StartCoroutine(
			DoLerpAlphaScale(
				this.gameObject.GetComponent<CanvasGroup>(),
				0f,
				1.0f,
				1.4f,
				1.00f,
				0.2f,
				() => {
					// アニメーション終了後
					// 演出
					float now = int.Parse(Chara.instance.getNowPoint());
					// Parsed as int but held as float so the division isn't integer division; 30
					// and 100 give 0.3, and the current gauge fills to 30% over 0.5 seconds.
					float next = int.Parse(Chara.instance.getNecessaryPoint());
					float nowPer = now / next;
					StartCoroutine(
						DoLerpFillAmount(
							UseCandyHeartNow,
							0,
							nowPer,
							0.5f,
							() => {
							}
						)
					);
				}
			)
		);
	}

	/// <summary>
	/// キャンディをの数をプラス
	/// 増えた分を受け取り
	/// Heartゲージを増やす
	/// </summary>
	/// <param name="amount">Amount.</param>
	public void PlusAmount(Text amount) {

		// A stock of zero or less closes this popup and opens the no-candy popup without changing
		// anything.
		if (int.Parse(Me.instance.getCandy()) <= 0) {
			CommonMenuPopupAdapter.instance.HideUseCandyPopup();
			PopupManager.instance.ShowSelectDontHaveCandy();
			return;
		}

		// 所持数以上にプラスしない
		if (int.Parse(amount.text) < int.Parse(Me.instance.getCandy())) {

			Debug.Log(amount.text);

			// The count rises only while it is below the candies held, so it stops at the stock.
			amount.text = (int.Parse(amount.text) + 1).ToString();

			// 初期値
			float FromPointPre = int.Parse(Chara.instance.getNowPoint()) + PreAddLoversPoint;
			// The float and int copies of the same totals feed the gauge ratio and the label
			// respectively.
			int FromPoint = int.Parse(Chara.instance.getNowPoint()) + PreAddLoversPoint;
			// 変動を記録
			PreAddLoversPoint += CandyLoversPointUpCount;
			// 加算後
			float ToPointPre = int.Parse(Chara.instance.getNowPoint()) + PreAddLoversPoint;
			int ToPoint = int.Parse(Chara.instance.getNowPoint()) + PreAddLoversPoint;

			float next = int.Parse(Chara.instance.getNecessaryPoint());
			float FromPer = FromPointPre / next;
			// Example: at 30 of 100 points with the count going from 2 to 3, From is 50 and To is
			// 60, so the add gauge moves from 0.5 to 0.6 and the label from 50 / 100 to 60 / 100.
			float ToPer = ToPointPre / next;

			StartCoroutine(
				DoLerpFillAmount(
					UseCandyHeartAdd,
					FromPer,
					ToPer,
					0.2f,
					() => {
					}
				)
			);
			StartCoroutine(
				DoLerpNumber(
					UseCandyLoversCount,
					FromPoint,
					ToPoint,
					0.2f,
					() => {
					}
				)
			);
		}
	}

	/// <summary>
	/// キャンディの数をマイナスにする
	/// 現在の数から(CandyLoversPointUpCount)を減らす
	/// </summary>
	/// <param name="amount">Amount.</param>
	public void MinusAmount(Text amount) {

		if (int.Parse(Me.instance.getCandy()) <= 0) {
			CommonMenuPopupAdapter.instance.HideUseCandyPopup();
			PopupManager.instance.ShowSelectDontHaveCandy();
			return;
		}


		//0以下は押されないようにする
		if (int.Parse(amount.text) > 0) {
			Debug.Log(amount.text);

			// マイナスにする
			amount.text = (int.Parse(amount.text) - 1).ToString();

			// 初期値
			float FromPointPre = int.Parse(Chara.instance.getNowPoint()) + PreAddLoversPoint;
			// Mirrors PlusAmount with the offset dropping by 10; at 30 of 100 points with a count
			// of 3, the label goes from 60 / 100 to 50 / 100.
			int FromPoint = int.Parse(Chara.instance.getNowPoint()) + PreAddLoversPoint;
			// 変動を記録
			PreAddLoversPoint -= CandyLoversPointUpCount;
			// 加算後
			float ToPointPre = int.Parse(Chara.instance.getNowPoint()) + PreAddLoversPoint;
			int ToPoint = int.Parse(Chara.instance.getNowPoint()) + PreAddLoversPoint;

			float next = int.Parse(Chara.instance.getNecessaryPoint());
			float FromPer = FromPointPre / next;
			float ToPer = ToPointPre / next;

			// 減らすときは残りを返す
			StartCoroutine(
				DoLerpFillAmount(
					UseCandyHeartAdd,
					FromPer,
					ToPer,
					0.2f,
					() => {
					}
				)
			);
			StartCoroutine(
				DoLerpNumber(
					UseCandyLoversCount,
					FromPoint,
					ToPoint,
					0.2f,
					() => {
					}
				)
			);
		}
	}

	/// <summary>
	/// 所持キャンディを全て使用（消費）
	/// </summary>
	/// <param name="amount">Amount.</param>
	public void UseAllCandy(Text amount) {

		if (int.Parse(Me.instance.getCandy()) <= 0) {
			CommonMenuPopupAdapter.instance.HideUseCandyPopup();
			PopupManager.instance.ShowSelectDontHaveCandy();
			return;
		}

		// 初期値
		float FromPointPre = int.Parse(Chara.instance.getNowPoint()) + PreAddLoversPoint;
		// Only the gap between stock and current count is added, so the offset ends at stock × 10
		// whatever was picked before. Example: 5 held, 2 picked, 30 of 100 points gives result 3,
		// an offset going from 20 to 50, and a label going from 50 / 100 to 80 / 100. A preview
		// past the needed points gives a ratio above 1, and the label shows the full total, such
		// as 130 / 100.
		int FromPoint = int.Parse(Chara.instance.getNowPoint()) + PreAddLoversPoint;
		// 所持アイテム数
		int result = int.Parse(Me.instance.getCandy()) - int.Parse(amount.text);
		// 所持アイテム数 * CandyLoversPointUpCount = 増加分
		PreAddLoversPoint += (CandyLoversPointUpCount * result);
		// アイテムボタン押したときのAmountを更新する
		amount.text = Me.instance.getCandy();
		// 加算後
		float ToPointPre = int.Parse(Chara.instance.getNowPoint()) + PreAddLoversPoint;
		int ToPoint = int.Parse(Chara.instance.getNowPoint()) + PreAddLoversPoint;

		float next = int.Parse(Chara.instance.getNecessaryPoint());
		float FromPer = FromPointPre / next;
		float ToPer = ToPointPre / next;

		StartCoroutine(
			DoLerpFillAmount(
				UseCandyHeartAdd,
				FromPer,
				ToPer,
				0.3f,
				() => {
				}
			)
		);
		StartCoroutine(
			DoLerpNumber(
				UseCandyLoversCount,
				FromPoint,
				ToPoint,
				0.3f,
				() => {
				}
			)
		);
	}

	/// <summary>
	/// Plusで増やした分をリセット（最小値をゼロにする）
	/// </summary>
	/// <param name="amount">Amount.</param>
	public void UseResetCandy(Text amount) {

		if (int.Parse(Me.instance.getCandy()) <= 0) {
			CommonMenuPopupAdapter.instance.HideUseCandyPopup();
			PopupManager.instance.ShowSelectDontHaveCandy();
			return;
		}

		// 初期値
		float FromPointPre = int.Parse(Chara.instance.getNowPoint()) + PreAddLoversPoint;
		// Subtracting count × 10 brings the offset back to zero. With a count of 4 at 30 of 100
		// points, the label animates from 70 / 100 back to 30 / 100.
		int FromPoint = int.Parse(Chara.instance.getNowPoint()) + PreAddLoversPoint;
		// 変動を取得		
		PreAddLoversPoint -= CandyLoversPointUpCount * int.Parse(amount.text);
		amount.text = "0";
		// 加算後
		float ToPointPre = int.Parse(Chara.instance.getNowPoint()) + PreAddLoversPoint;
		int ToPoint = int.Parse(Chara.instance.getNowPoint()) + PreAddLoversPoint;


		float next = int.Parse(Chara.instance.getNecessaryPoint());
		float FromPer = FromPointPre / next;
		float ToPer = ToPointPre / next;

		StartCoroutine(
			DoLerpFillAmount(
				UseCandyHeartAdd,
				FromPer,
				ToPer,
				0.3f,
				() => {
				}
			)
		);
		StartCoroutine(
			DoLerpNumber(
				UseCandyLoversCount,
				FromPoint,
				ToPoint,
				0.3f,
				() => {
				}
			)
		);

	}

	/// <summary>
	/// 決定ボタンで使用するキャンディ数を確認ポップアップに渡す
	/// </summary>
	/// <param name="amount"></param>
	public void UseSelectedCandy(Text amount, GameObject go) {

		if (int.Parse(Me.instance.getCandy()) <= 0) {
			CommonMenuPopupAdapter.instance.HideUseCandyPopup();
			PopupManager.instance.ShowSelectDontHaveCandy();
			return;
		}

		//ゼロ以下では決定を押しても反応しないようにする
		if (int.Parse(amount.text) > 0) {
			// Only a positive count continues. The popup closes, the preview offset is cleared,
			// and the confirmation popup gets the count text and the 10-point step; this method
			// changes no candy or point values itself.
			CommonMenuPopupAdapter.instance.HideUseCandyPopup();
			PreAddLoversPoint = 0;//変動リセット
			PopupManager.instance.ShowSelectUseCandy(amount.text, CandyLoversPointUpCount);
		}
	}

	/// <summary>
	/// 演出
	/// </summary>
	/// <returns>The lerp.</returns>
	/// <param name="c">C.</param>
	/// <param name="fromAlpha">From alpha.</param>
	/// <param name="toAlpha">To alpha.</param>
	/// <param name="time">Time.</param>
	/// <param name="callback">Callback.</param>
	public IEnumerator DoLerpAlphaScale(CanvasGroup c, float fromAlpha, float toAlpha, float fromScale, float toScale, float time, Action callback) {
		// Alpha and scale share one timer/time fraction, which Mathf.Lerp clamps to 1. Both values
		// are set exactly to their targets once more after the loop, and only then does callback
		// run.
		float timer = 0f;
		c.gameObject.SetActive(true);
		c.alpha = fromAlpha;
		c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(fromScale, fromScale);
		while (timer <= time) {
			timer += Time.deltaTime;
			c.alpha = Mathf.Lerp(fromAlpha, toAlpha, timer / time);
			c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(
				Mathf.Lerp(fromScale, toScale, timer / time), Mathf.Lerp(fromScale, toScale, timer / time));
			yield return null;
		}
		c.alpha = toAlpha;
		c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(
			toScale, toScale);
		if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// ハートが変動するのを補間して動かすアニメーション
	/// </summary>
	/// <returns></returns>
	/// <param name="i"></param>
	/// <param name="now"></param>
	/// <param name="to"></param>
	/// <param name="time"></param>
	/// <param name="callback"></param>
	public IEnumerator DoLerpFillAmount(Image i, float now, float to, float time, HeartAction callback) {
		// timer is checked before it is advanced, so the loop makes at least one step, and
		// fillAmount is set exactly to to once the loop ends.
		float timer = 0f;
		i.fillAmount = now;
		while (timer <= time) {
			timer += Time.deltaTime;
			i.fillAmount = Mathf.Lerp(now, to, timer / time);
			yield return null;
		}
		i.fillAmount = to;
		if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// 数が変化するのを補間して動かすアニメーション
	/// </summary>
	/// <returns></returns>
	/// <param name="t"></param>
	/// <param name="now"></param>
	/// <param name="to"></param>
	/// <param name="time"></param>
	/// <param name="callback"></param>
	public IEnumerator DoLerpNumber(Text t, int now, int to, float time, NumberAction callback) {
		float timer = 0f;
		// The needed-points string is read once at the start, so the denominator stays the same
		// for the whole animation.
		string next = Chara.instance.getNecessaryPoint();
		// The loop overwrites this bare number before its first yield, so it never appears on a
		// drawn frame.
		t.text = string.Empty + now;
		while (timer <= time) {
			timer += Time.deltaTime;
			// The cast drops the fraction, so values in between round toward zero, and the exact
			// target is written after the loop.
			t.text = (int)Mathf.Lerp(now, to, timer / time) + " / " + next;
			yield return null;
		}
		t.text = to + " / " + next;
		if (callback != null) {
			callback();
		}
	}

}
