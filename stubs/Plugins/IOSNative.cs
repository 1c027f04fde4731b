// Stand-in for Stan's Assets' iOS Native plug-in (StoreKit, notifications, camera): the game is the Android build and
// never subscribes these handlers, so these are an iOS device's plain types; picking an image fails.
using System;
using UnityEngine;

// The same kept singleton as the Android plug-in's.
public abstract class ISN_Singleton<T> : SA_Singleton<T> where T : MonoBehaviour { }

public class ISN_Error
{
    public int Code;
    public string Description = "";
}

public class ISN_Result
{
    public bool IsSucceeded { get; }
    public ISN_Error Error { get; }
    public ISN_Result(bool isSucceeded, ISN_Error error = null) { IsSucceeded = isSucceeded; Error = error ?? new ISN_Error(); }
}

public enum InAppPurchaseState { Purchased, Deferred, Failed }

public class IOSStoreKitResult : ISN_Result
{
    public string ProductIdentifier = "", Receipt = "";
    public InAppPurchaseState State = InAppPurchaseState.Failed;
    public IOSStoreKitResult() : base(false) { }
}

public class IOSStoreKitRestoreResult : ISN_Result
{
    public IOSStoreKitRestoreResult() : base(false) { }
}

public class IOSStoreKitVerificationResponse
{
    public string originalJSON = "";
}

[Flags]
public enum NotificationType { Badge = 1, Sound = 2, Alert = 4 }

public class IOSNotificationDeviceToken
{
    public string tokenString = "";
}

public class ISN_LocalNotification
{
    public string Message = "";
}

public class IOSNotificationController
{
#pragma warning disable CS0067 // nothing on this device raises them
    public static event Action<IOSNotificationDeviceToken> OnDeviceTokenReceived;
    public static event Action<ISN_Result> OnNotificationScheduleResult;
#pragma warning restore CS0067
    public static int AllowedNotificationsType;
}

public enum ISN_ImageSource { Album }

public class IOSImagePickResult : ISN_Result
{
    public Texture2D Image;
    public IOSImagePickResult() : base(false) { }
}

public class IOSCamera : ISN_Singleton<IOSCamera>
{
#pragma warning disable CS0067
    public static event Action<ISN_Result> OnImageSaved;
#pragma warning restore CS0067
    public static event Action<IOSImagePickResult> OnImagePicked;

    /// <summary>
    /// Raises OnImagePicked at once with a failed result and no Image, unlike the plug-in, which
    /// opens the device's photo picker and reports the choice later.
    /// </summary>
    public void PickImage(ISN_ImageSource source) { OnImagePicked?.Invoke(new IOSImagePickResult()); }
}

public class IOSMessage
{
    public string title, message;
    public static IOSMessage Create(string title, string message) { return new IOSMessage { title = title, message = message }; }
}
