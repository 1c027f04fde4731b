// Stand-in for Stan's Assets' Android Native plug-in (SA_Singleton, billing, GCM push, local notifications,
// advertising id, gallery screenshots): a device with no payment. A purchase never succeeds and the inventory owns
// nothing unless a test calls AndroidInventory.AddPurchase or AndroidInAppPurchaseManager.PayNextPurchase (internal:
// no input line reaches them); push registration, the advertising id and screenshots succeed with values made on
// this machine. Results come two frames later, as from a device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T _instance;

    // Made on a new kept GameObject when first asked (again if the last one was destroyed).
    public static T instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<T>();
            }
            return _instance;
        }
    }
    public static T Instance { get { return instance; } }

    protected void Later(Action result) { StartCoroutine(AfterTwoFrames(result)); }

    static IEnumerator AfterTwoFrames(Action result)
    {
        yield return null;
        yield return null;
        result();
    }

    // A stable id made from this machine and user.
    internal static string MachineId(string salt)
    {
        using (MD5 md5 = MD5.Create())
            return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(salt + "/" + Environment.MachineName + "/" + Environment.UserName))).ToString();
    }
}

// ---- billing ----

public class GooglePurchaseTemplate
{
    public string SKU = "", orderId = "", originalJson = "", signature = "";
}

public class BillingResult
{
    internal const int OK = 0, USER_CANCELED = 1, ITEM_NOT_OWNED = 8; // Google Play billing response codes
    public int response;
    public string message;
    public GooglePurchaseTemplate purchase;
    public bool isSuccess { get { return response == OK; } }
    public BillingResult(int response, string message, GooglePurchaseTemplate purchase = null)
    {
        this.response = response; this.message = message; this.purchase = purchase;
    }
}

public class AndroidInventory
{
    readonly HashSet<string> owned = new HashSet<string>();
    public bool IsProductPurchased(string sku) { return owned.Contains(sku); }
    // For tests only: the inventory then owns sku (as an unconsumed purchase).
    internal void AddPurchase(string sku) { owned.Add(sku); }
    internal bool Remove(string sku) { return owned.Remove(sku); }
}

public class AndroidInAppPurchaseManager : SA_Singleton<AndroidInAppPurchaseManager>
{
    public static event Action<BillingResult> ActionBillingSetupFinished, ActionRetrieveProducsFinished, ActionProductPurchased, ActionProductConsumed;

    readonly List<string> products = new List<string>();
    public AndroidInventory Inventory { get; } = new AndroidInventory();

    // The static events go with the kept object (only a host reset destroys it).
    void OnDestroy() { ActionBillingSetupFinished = ActionRetrieveProducsFinished = ActionProductPurchased = ActionProductConsumed = null; }

    public void AddProduct(string sku) { if (!products.Contains(sku)) products.Add(sku); }

    public void LoadStore() { Later(() => ActionBillingSetupFinished?.Invoke(new BillingResult(BillingResult.OK, "Setup successful."))); }

    public void RetrieveProducDetails() { Later(() => ActionRetrieveProducsFinished?.Invoke(new BillingResult(BillingResult.OK, "Inventory loaded."))); }

    readonly HashSet<string> paying = new HashSet<string>();

    // For tests only: the next purchase of sku is paid (its receipt made here), and the inventory owns sku until consumed.
    internal void PayNextPurchase(string sku) { paying.Add(sku); }

    public void purchase(string sku)
    {
        if (paying.Remove(sku))
        {
            Inventory.AddPurchase(sku);
            GooglePurchaseTemplate paid = new GooglePurchaseTemplate { SKU = sku, orderId = "GPA.0001", signature = "signature", originalJson = "{\"productId\":\"" + sku + "\"}" };
            Later(() => ActionProductPurchased?.Invoke(new BillingResult(BillingResult.OK, "Purchased.", paid)));
            return;
        }
        Later(() => ActionProductPurchased?.Invoke(new BillingResult(BillingResult.USER_CANCELED, "Purchase not made: no payment on this device.")));
    }

    public void Consume(string sku)
    {
        BillingResult result = Inventory.Remove(sku)
            ? new BillingResult(BillingResult.OK, "Consumed.", new GooglePurchaseTemplate { SKU = sku })
            : new BillingResult(BillingResult.ITEM_NOT_OWNED, "Item not owned.");
        Later(() => ActionProductConsumed?.Invoke(result));
    }
}

// ---- push (GCM) ----

public class GP_GCM_RegistrationResult
{
    public bool isSuccess;
    public string RegistrationDeviceId;
    public GP_GCM_RegistrationResult(bool isSuccess, string registrationDeviceId) { this.isSuccess = isSuccess; RegistrationDeviceId = registrationDeviceId; }
}

public class GoogleCloudMessageService : SA_Singleton<GoogleCloudMessageService>
{
    public static event Action<GP_GCM_RegistrationResult> ActionCMDRegistrationResult;
#pragma warning disable CS0067 // no push message comes here
    public static event Action<string> ActionCouldMessageLoaded;
#pragma warning restore CS0067

    void OnDestroy() { ActionCMDRegistrationResult = null; }

    public void Init() { }

    public void RgisterDevice()
    {
        string id = MachineId("gcm");
        Later(() => ActionCMDRegistrationResult?.Invoke(new GP_GCM_RegistrationResult(true, id)));
    }
}

// ---- local notifications ----

public class AndroidNotificationBuilder
{
    public int Id { get; }
    public string Title { get; }
    public string Message { get; }
    public int Time { get; }
    public AndroidNotificationBuilder(int id, string title, string message, int time) { Id = id; Title = title; Message = message; Time = time; }
}

public class AndroidNotificationManager : SA_Singleton<AndroidNotificationManager>
{
    public event Action<int> OnNotificationIdLoaded;

    // What is scheduled, by id (nothing is ever shown).
    public readonly Dictionary<int, AndroidNotificationBuilder> Scheduled = new Dictionary<int, AndroidNotificationBuilder>();

    // Each shows a screen line: "[notification] <id> <seconds from now> <title>" and "[notification] cancel <id>".
    public int ScheduleLocalNotification(AndroidNotificationBuilder builder)
    {
        Scheduled[builder.Id] = builder;
        Engine.Line("[notification] " + builder.Id + " " + builder.Time + " " + builder.Title);
        return builder.Id;
    }

    public void CancelLocalNotification(int id, bool clearFromPrefs = true)
    {
        Scheduled.Remove(id);
        Engine.Line("[notification] cancel " + id);
    }

    // The app was not started from a notification: 0.
    public void LocadAppLaunchNotificationId() { Later(() => OnNotificationIdLoaded?.Invoke(0)); }
}

// ---- advertising id ----

public class GooglePlayResult
{
    public bool IsSucceeded { get; }
    public GooglePlayResult(bool isSucceeded) { IsSucceeded = isSucceeded; }
}

public class GP_AdvertisingIdLoadResult : GooglePlayResult
{
    public string id;
    public GP_AdvertisingIdLoadResult(string id) : base(true) { this.id = id; }
}

public class GooglePlayUtils : SA_Singleton<GooglePlayUtils>
{
    public static event Action<GP_AdvertisingIdLoadResult> ActionAdvertisingIdLoaded;

    void OnDestroy() { ActionAdvertisingIdLoaded = null; }

    public void GetAdvertisingId()
    {
        string id = MachineId("advertising");
        Later(() => ActionAdvertisingIdLoaded?.Invoke(new GP_AdvertisingIdLoadResult(id)));
    }
}

// ---- gallery ----

public class AndroidActivityResult
{
    public bool IsSucceeded { get; }
    public AndroidActivityResult(bool isSucceeded) { IsSucceeded = isSucceeded; }
}

public class GallerySaveResult : AndroidActivityResult
{
    public string imagePath;
    public GallerySaveResult(bool isSucceeded, string imagePath) : base(isSucceeded) { this.imagePath = imagePath; }
}

public class AndroidCamera : SA_Singleton<AndroidCamera>
{
    public event Action<GallerySaveResult> OnImageSaved;

    // A screenshot maker object takes the shot on a later frame; the "gallery" is temporaryCachePath.
    public void SaveScreenshotToGallery(string name)
    {
        new GameObject("SA_ScreenShotMaker").AddComponent<SA_ScreenShotMaker>().Take(name, result => OnImageSaved?.Invoke(result));
    }
}

public class SA_ScreenShotMaker : MonoBehaviour
{
    // The screen draws nothing: the shot is a blank 1x1 PNG.
    static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

    internal void Take(string name, Action<GallerySaveResult> done) { StartCoroutine(Shoot(name, done)); }

    IEnumerator Shoot(string name, Action<GallerySaveResult> done)
    {
        yield return null;
        yield return null;
        GallerySaveResult result;
        try
        {
            string path = Path.Combine(Application.temporaryCachePath, name + ".png");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, BlankPng);
            result = new GallerySaveResult(true, path);
        }
        catch (Exception x)
        {
            Debug.Log("SA_ScreenShotMaker: " + x.Message);
            result = new GallerySaveResult(false, "");
        }
        done(result);
        Destroy(gameObject);
    }
}
