/*
 * Tracks the local user's permission string from the server user variable "permission", answers
 * entitlement checks against it and routes in-app purchases by platform. Reinit starts a coroutine
 * that waits until the local user exists and carries the variable, then stores it and sets Ready.
 * Awake's subscription to local user variable updates then keeps the value current and raises
 * OnPermissionUpdate. Each purchase outcome is logged as an analytics event and reported through a
 * single PurchaseResult callback.
 */
using System;
using System.Collections;
using System.Linq;

using UnityEngine;
using Sfs2X.Entities;

public class PermissionManager : Singleton<PermissionManager>
{
	/// <summary>
	/// Raw permission text. Checks use substring Contains, so a code matches anywhere in it. It
	/// stays null until the coroutine or a variable update sets it.
	/// </summary>
	private string currentPermissions;
	
	public string CurrentPermissions
	{
		get
		{
			return this.currentPermissions;
		}
	}
	
	public bool Ready
	{
		get;
		private set;
	}
	
	public bool PurchasingEnabled
	{
		get;
		private set;
	}
	
	private void Awake()
	{
		Ready = false;
		
		DontDestroyOnLoad(this.gameObject);
		// Subscribes once for the life of this object; OnDestroy unsubscribes only if GameCore
		// still exists.
		GameCore.Instance.OnLocalUserVariableUpdate += HandleLocalUserVariableUpdate;
	}
	
	public void Reinit()
	{
		// The inner call builds the iterator from the private waiting method below, and the outer
		// MonoBehaviour overload runs it. Each call starts another waiting coroutine.
		StartCoroutine(StartCoroutine());
	}
	
	private IEnumerator StartCoroutine()
	{
		// Wait for login user to be ready
		while( GameCore.instance.LocalUser == null || !GameCore.instance.LocalUser.ContainsVariable("permission"))
		{
			// Polls once per frame.
			yield return null;
		}
		
		// If the variable exists but GetVariable returns null, currentPermissions is left null
		// while Ready still becomes true.
		currentPermissions = (GameCore.instance.LocalUser.GetVariable("permission") != null ? GameCore.instance.LocalUser.GetVariable("permission").GetStringValue() : null);
		
		this.Ready = true;
	}
	
	void OnDestroy()
	{
		if(Singleton<GameCore>.IsCreated)
		{
			GameCore.Instance.OnLocalUserVariableUpdate -= HandleLocalUserVariableUpdate;
		}
	}
	
	public delegate void PermissionUpdateHandler(string permissions);
	/// <summary>
	/// Starts as an empty delegate, so raising it without subscribers does not throw.
	/// </summary>
	public event PermissionUpdateHandler OnPermissionUpdate = delegate { };
	
	private void HandleLocalUserVariableUpdate(User user, System.Collections.ArrayList changedVars)
	{
		// changedVars holds the names of the variables that changed; updates that do not touch
		// "permission" are ignored.
		if(!changedVars.Contains("permission"))
		{
			return;
		}
		
		
		currentPermissions = user.GetVariable("permission").GetStringValue();
		OnPermissionUpdate(this.currentPermissions);
	}
	
	public bool HasEpisode(EpisodeCode episode)
	{
		// Codes up to EP01_B in the enum's order are open to everyone; any later code needs the
		// subscriber code in the permission string.
		if(episode <= EpisodeCode.EP01_B)
		{
			return true;
		}
		
		return IsSubscriber();
	}
	
	public bool IsSubscriber()
	{
		// Needs the permissions already loaded, because Contains is called directly on the stored
		// string.
		return CurrentPermissions.Contains(PermissionCode.AllEpisodes);
	}
	
	public bool CanChat()
	{
		return currentPermissions.Contains(PermissionCode.Chat);
	}
	
	private static System.Collections.Generic.IEnumerable<EpisodeCode> AllCodes = ((EpisodeCode[]) Enum.GetValues(typeof(EpisodeCode))).Cast<EpisodeCode>();
	
	public void PurchaseProduct(Product product, System.Action<PurchaseResult> onComplete)
	{
		// Throws before anything is logged when no store is set. Platforms other than iPhone and
		// Android also throw, but only after the start event has been logged.
		if(Utils.Store == Store.None)
		{
			throw new NotSupportedException();
		}
		
		Log.TrackEvent("PurchaseProductStart", new Plist
		{
			{"store", Utils.Store.ToString()},
			{"storename", Utils.StoreName},
			{"product", product.Id}
		});
		
		if(Utils.Platform == RuntimePlatform.IPhonePlayer)
		{
			// The App Store path has three outcomes: success, failure with a message, and cancel.
			PurchaseViaAppStore(product,
								message =>
			{
				Log.TrackEvent("PreServerPurchaseProductSuccess", new Plist
				{
					{"store", Utils.Store.ToString()},
					{"storename", Utils.StoreName},
					{"product", product.Id}
				});
				
				onComplete(new PurchaseResult
				{
					Success = true
				});
			}, 
			message =>
			{
				Log.TrackEvent("PurchaseProductFail", new Plist
				{
					{"store", Utils.Store.ToString()},
					{"storename", Utils.StoreName},
					{"product", product.Id},
					{"message", message}
				});
				
				onComplete(new PurchaseResult
				{
					Success = false,
					Message = message
				});
			}, 
			message =>
			{
				Log.TrackEvent("PurchaseProductCancel", new Plist
				{
					{"store", Utils.Store.ToString()},
					{"storename", Utils.StoreName},
					{"product", product.Id}
				});
				
				// A cancel is reported as a failure, but with DontShowFailFeedback set so callers
				// can skip the error feedback.
				onComplete(new PurchaseResult
				{
					Success = false,
					DontShowFailFeedback = true
				});
			});
		}
		else if(Utils.Platform == RuntimePlatform.Android)
		{
			// Google Play has no cancel outcome. Its failure callback also receives an int code,
			// which is not passed on to onComplete.
			PurchaseViaGooglePlay(product,
								() =>
			{
				Log.TrackEvent("PreServerPurchaseProductSuccess", new Plist
				{
					{"store", Utils.Store.ToString()},
					{"storename", Utils.StoreName},
					{"product", product.Id}
				});
				
				onComplete(new PurchaseResult
				{
					Success = true
				});
			}, 
			(message, code) =>
			{
				Log.TrackEvent("PurchaseProductFail", new Plist
				{
					{"store", Utils.Store.ToString()},
					{"storename", Utils.StoreName},
					{"product", product.Id},
					{"message", message}
				});
				
				onComplete(new PurchaseResult
				{
					Success = false,
					Message = message
				});
			});
		}
		else
		{
			throw new NotSupportedException();
		}
	}
	
	private void UpdatePermissionsOnPurchase(Product product, Action<bool> onComplete)
	{
		TAGiveUserPermissionER er = new TAGiveUserPermissionER(GameCore.instance.SmartFox, onComplete);
		er.Initialize(product.Permissions);
		er.Send();
	}
	
	private static void SetStoredUsernameHash(string usernameHash)
	{
		string username, hash;
		
		KeyChainBinding.GetKeyChainData(out username, out hash);
		
		if(string.IsNullOrEmpty(username))
		{
			KeyChainBinding.SetKeyChainData("hash", usernameHash);
		}
	}
	
	private static void GetStoredUsernameHash(System.Action<string> onComplete)
	{
		string usernameHash = null;
		
		string username, hash;
		
		KeyChainBinding.GetKeyChainData(out username, out hash);
		
		if(!string.IsNullOrEmpty(username))
		{
			usernameHash = hash;
		}
		
		onComplete(usernameHash);
	}
	
	private void PurchaseViaAppStore(Product product, System.Action<string> onSuccess, System.Action<string> onFail, System.Action<string> onCancel)
	{
		Debug.Log("Purchasing product " + product.Id + " from App Store");
		
		onSuccess("Faked");
	}
	
	private void PurchaseViaGooglePlay(Product product, System.Action onSuccess, System.Action<string, int> onFail)
	{
		Debug.Log("Purchasing product " + product.Id + " from Google Play");
		
		onSuccess();
	}
	
	/// <summary>
	/// Reports success at once without contacting any store.
	/// </summary>
	public void RestorePurchases(System.Action<PurchaseResult> onComplete)
	{
		// Ships with removed products: No restore candidates in theory, stay safe and not crashed
		onComplete(new PurchaseResult { 
			Success = true
		});
	}
}
