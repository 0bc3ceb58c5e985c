/*
 * Drives a ship selection screen with four slots. It shows one ship model, places a selector under
 * its slot, and animates the stat bars and price text. InitializeShipDisplay sets everything at
 * once, moving the selector with zero duration, and can start an endless spin of centerPivot.
 * DisplayShipInfo runs a chain through MoveShipSelector, DisplayShip and DisplayStat. The selector
 * slides while the mask and camera near plane hide the model, the model is swapped, and then the
 * stat bars tween and isAnimating clears. Every tween calls SetUpdate(true), so it runs even when
 * Time.timeScale is 0.
 */
using UnityEngine;
using UnityEngine.UI;
using Bingo.Talrorex;
using DG.Tweening;

public class ShipSelectionElement : MonoBehaviour
{
    public int currentIndex;

    public Text textShipName;
    public Text textShipPrice;
    public Text textLoad;

    public Image imgHandling;
    public Image imgPower;
    public Image imgAcceleration;

    public Button buttonShip0;
    public Button buttonShip1;
    public Button buttonShip2;
    public Button buttonShip3;
    public Button buttonAboard;

    public RectTransform rectShipSelector;
    public RectTransform rectShipMask;
    public RectTransform rectDividerLoad;

    public GameObject centerPivot;

    public Camera uiShipCamera;
    public GameObject[] shipModel;
    public Text textTotalOrbs;

    /// <summary>
    /// Local x of the selector for each ship slot, indexed by data.index, so only indices 0 to 3
    /// are valid.
    /// </summary>
    private float[] position = new float[] {-458.2f, -152f, 153f, 458.7f};
    private bool isAnimating;
    private Vector3 origntalRotation;
    

    void Start()
    {
        origntalRotation = centerPivot.transform.eulerAngles;
    }

    public void InitializeShipDisplay (ShipData data, bool isinitialize = false){

        for(int index = 0; index < shipModel.Length; index++){
            shipModel[index].gameObject.SetActive(index == data.index? true:false);
        }

        rectShipSelector.DOLocalMoveX(position[data.index], 0f);

        // Each stat is scaled to a 0 to 1 fill: handling over 1000, power over 10, damage over
        // 100; handling 500 fills half the bar. The acceleration bar shows damage.
        imgHandling.fillAmount = data.handling/1000f;
        imgPower.fillAmount = data.power/10f;
        imgAcceleration.fillAmount = data.damage/100f; 
        // Holds the player's current ship index rather than the displayed ship, so
        // MoveShipSelector compares taps against it.
        currentIndex = MonoSingleton<DataController>.Instance.playerData.shipIndex;
        
        if (isinitialize){
            // One turn every 5 seconds, linear and looping forever.
            centerPivot.transform.DOLocalRotate(new Vector3(0,360f,0),5f, RotateMode.FastBeyond360)
                                .SetLoops(-1,LoopType.Incremental).SetEase(Ease.Linear).SetUpdate(true); 
        }
        // A ship whose isFinished is 0 reads "SELECT"; otherwise its price is shown. The player's
        // current ship always reads "CURRENT".
        if( data.data.isFinished == 0){
            textShipPrice.text = data.index == MonoSingleton<DataController>.Instance.playerData.shipIndex ? "CURRENT" : "SELECT";
        }else{
             textShipPrice.text = data.index == MonoSingleton<DataController>.Instance.playerData.shipIndex ? "CURRENT" : string.Format("{0:N0} ORBS", data.price);
        }

        // Alpha is set to 0 and the 0.1 s fade runs twice, each loop restarting from transparent,
        // so the text blinks.
        Color color = textShipPrice.color;
        color.a = 0f;  
        textShipPrice.color = color;
        textShipPrice.DOFade(1f, 0.1f).SetLoops(2).SetUpdate(true);
        textTotalOrbs.text = string.Format("{0:N0}", MonoSingleton<DataController>.Instance.playerData.orbCollected);
    }

    public void DisplayShipInfo (ShipData data)
    {
        textTotalOrbs.text = string.Format("{0:N0}", MonoSingleton<DataController>.Instance.playerData.orbCollected);

        // Taps that arrive while a switch animation runs are ignored.
        if ( !isAnimating)
            MoveShipSelector(data);
    }

    private void MoveShipSelector (ShipData data){
        Debug.Log("Move ship selector");
       // The divider collapses to zero width here and grows back to 179 after the selector
       // arrives, then textLoad blinks.
       Vector2 loadsize = rectDividerLoad.sizeDelta;
       loadsize.x = 0;
       rectDividerLoad.sizeDelta = loadsize;
       textTotalOrbs.text = string.Format("{0:N0}", MonoSingleton<DataController>.Instance.playerData.orbCollected);
       // A move to another ship holds off further taps until its stats are shown.
       isAnimating = data.index != currentIndex;
       currentIndex = data.index;
       rectShipSelector.DOLocalMoveX(position[data.index], 0.4f).SetEase(Ease.InSine).SetUpdate(true).OnComplete(()=>{
            Debug.Log("Oncompleted");
              rectDividerLoad.DOSizeDelta(new Vector2(179,2), 0.3f).SetUpdate(true).OnComplete(()=>{
                 Color color = textLoad.color;
                 color.a = 0f;
                 textLoad.color = color;
                 textLoad.DOFade(1f, 0.1f).SetLoops(2).SetUpdate(true);
              });
       });

       // Starts the model swap in parallel with the selector slide rather than after it.
       DisplayShip(data);
    }

    private void DisplayStat (ShipData data){

        DOTween.To ( () => imgHandling.fillAmount, x => imgHandling.fillAmount  = x, data.handling/1000f, 0.2f).SetUpdate(true);
        DOTween.To ( () => imgPower.fillAmount, x => imgPower.fillAmount  = x, data.power/10f, 0.2f).SetUpdate(true);
        // Only this last bar's completion clears isAnimating; all three bars take 0.2 s.
        DOTween.To ( () => imgAcceleration.fillAmount, x => imgAcceleration.fillAmount  = x, data.damage/100f, 0.2f)
                .SetUpdate(true)
                .OnComplete(()=>{isAnimating = false;});

        textShipName.text = data.name;
        if ( data.data.isFinished == 0){
            textShipPrice.text = data.index == MonoSingleton<DataController>.Instance.playerData.shipIndex ? "CURRENT" : "SELECT";
        }else{
            // Unlike InitializeShipDisplay, the price here carries a "PRICE : " prefix.
            textShipPrice.text = data.index == MonoSingleton<DataController>.Instance.playerData.shipIndex ? "CURRENT" : string.Format("PRICE : {0:N0} ORBS", data.price);
        }

        Color color = textShipPrice.color;
        color.a = 0f;  
        textShipPrice.color = color;
        textShipPrice.DOFade(1f, 0.1f).SetLoops(2).SetUpdate(true);

    }

    private void DisplayShip (ShipData data) {

        // The near clip plane moves out to 25 over 0.4 s while the mask slides to -327. The model
        // swap, the return of the plane to 0.01 and the mask's slide back to 327 all wait for
        // that. DisplayStat runs only after the mask returns.
        DOTween.To (() => uiShipCamera.nearClipPlane, x => uiShipCamera.nearClipPlane  = x, 25f, 0.4f).SetUpdate(true).OnComplete(()=>{
            for(int index = 0; index < shipModel.Length; index++){
                shipModel[index].gameObject.SetActive(index == data.index? true:false);
            }
            DOTween.To (() => uiShipCamera.nearClipPlane, x => uiShipCamera.nearClipPlane  = x, 0.01f, 0.4f).SetUpdate(true);
            rectShipMask.DOLocalMoveX(327f, 0.4f).SetUpdate(true).OnComplete(()=>{
                DisplayStat(data);
            });
        });

        rectShipMask.DOLocalMoveX(-327f, 0.4f).SetUpdate(true);
    }

    /// <summary>
    /// Replaces the price text with the warning and blinks it the same way as the price.
    /// </summary>
    public void ShowInsuffiecientFunds()
    {
        Color color = textShipPrice.color;
        color.a = 0f;
        textShipPrice.color = color;
        textShipPrice.DOFade(1f, 0.1f).SetLoops(2).SetUpdate(true);
        textShipPrice.text = "NOT ENOUGH ORBS";
    }
}
