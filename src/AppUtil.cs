/*
 * Static helpers for a Unity app: scene loading through a lazily created LoadingManager, memory
 * release, debug-gated logging, a reachability check, and a record of purchased product ids. The
 * purchase list lives in PlayerPrefs under one key, stored as a Base64 string of a
 * BinaryFormatter-serialized List<string>. SetPaidItem and ItemPaidCheck both read it through
 * LoadListValueWithKey, and only SetPaidItem writes it back. Deserialization runs through a binder
 * that admits only the requested type or its generic arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;

public class AppUtil : MonoBehaviour
{
    #region Info Setting
    #endregion

    #region Proper
    #endregion

    #region Methods
    public static void LoadLevel(string SceneName)
    {
        if (LoadingManager.Instance != null)
        {
            LoadingManager.Instance.LoadLevel(SceneName);
        }
        else
        {
            // With no LoadingManager yet, a new GameObject hosts one and is named after its type;
            // the instance is assigned before LoadLevel runs on it.
            LoadingManager.Instance = new GameObject().AddComponent<LoadingManager>();
            LoadingManager.Instance.gameObject.name = LoadingManager.Instance.GetType().Name;
            LoadingManager.Instance.LoadLevel(SceneName);
        }
    }

    public static void ReleaseMemory()
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    public static void Log(object message)
    {
        if (!AppConfig.isDebug) return;
        Debug.Log(message);
    }

    public static bool InternetReachability()
    {
        // Only NotReachable yields false; carrier data and local network both count as reachable.
        bool checkInternet = true;
        switch (Application.internetReachability)
        {
            case NetworkReachability.NotReachable:
                checkInternet = false;
                break;
            case NetworkReachability.ReachableViaCarrierDataNetwork:
                break;
            case NetworkReachability.ReachableViaLocalAreaNetwork:
                break;
        }
        return checkInternet;
    }
    #region Check iTem
    public static void SetPaidItem(string identityProduct)
    {
        List<string> lst = AppUtil.LoadListValueWithKey<string>("KEY_PURCHASED_LIST");
        // Adding only when absent keeps each id once, so a repeat purchase causes no write.
        if (!lst.Contains(identityProduct))
        {
            lst.Add(identityProduct);
            SaveListValueWithKey("KEY_PURCHASED_LIST", lst);
        }
    }
    public static bool ItemPaidCheck(string identityProduct)
    {
        List<string> lst = AppUtil.LoadListValueWithKey<string>("KEY_PURCHASED_LIST");
        return lst.Contains(identityProduct);
    }

    public static List<T> LoadListValueWithKey<T>(string key)
    {
        List<T> lst = new List<T>();
        // With no stored key an empty list is returned; a stored value that fails to decode throws
        // instead.
        if (PlayerPrefs.HasKey(key))
        {
            string stringValue = PlayerPrefs.GetString(key);
            lst = Deserialize<List<T>>(stringValue);
        }
        return lst;
    }

    static void SaveListValueWithKey(string key, List<string> value)
    {
        string stringValue = Serialize(value);
        PlayerPrefs.SetString(key, stringValue);
        PlayerPrefs.Save();
    }
    public static string Serialize(List<string> obj)
    {
        BinaryFormatter b = new BinaryFormatter();
        MemoryStream m = new MemoryStream();
        b.Serialize(m, obj);
        return System.Convert.ToBase64String(m.GetBuffer());
    }
    public static T Deserialize<T>(string str)
    {
        BinaryFormatter b = new BinaryFormatter();
        b.Binder = new AllowedTypesBinder(typeof(T));
        MemoryStream m = new MemoryStream(System.Convert.FromBase64String(str));
        return (T)b.Deserialize(m);
    }

    sealed class AllowedTypesBinder : SerializationBinder
    {
        readonly Type allowedType;

        public AllowedTypesBinder(Type allowedType)
        {
            this.allowedType = allowedType;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Resolves the type from its assembly-qualified name; an unresolvable or disallowed
            // type throws SerializationException and stops the read.
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
            {
                throw new SerializationException("Unexpected type in stored data: " + typeName);
            }
            return type;
        }

        bool IsAllowed(Type type)
        {
            if (type == allowedType) return true;
            // For List<string>, List<string> passes as the exact type, and both string and
            // string[] pass as its generic argument, directly or as an array's element type.
            Type checkType = type.IsArray ? type.GetElementType() : type;
            foreach (Type argument in allowedType.GetGenericArguments())
            {
                if (checkType == argument) return true;
            }
            return false;
        }
    }
    #endregion
    #endregion

    /// <summary>
    /// Static and shared by every caller; this class never assigns it, so it stays null until set.
    /// </summary>
    public static Dictionary<string, Sprite> ImageDataPool;
}
