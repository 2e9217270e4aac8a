/*
 * Describes one toast: its text, a reward sprite or texture path, counts, sounds, layout and a
 * completion callback. The constructor takes default in and out sounds from ToastManager when it
 * exists, and the factory methods fill in the fields for a plain message, a daily word or a store
 * item.
 */
using UnityEngine;
using EvneDor.Store.Core;

public class ToastMessageData
{
    public enum LayoutType
    {
        Auto,
        Daily,
    }

    public LayoutType layout;
    public string message;
    public string rewardDesc;
    public string rewardSprite;
    public int total;
    public int amount;
    public AudioPoolClip rewardSoundIn;
    public AudioPoolClip rewardSoundOut;
    public string rewardTexturePath;

    public System.Action onComplete;
   
    public ToastMessageData()
    {
        if( ToastManager.Instance != null )
        {
            rewardSoundIn  = ToastManager.Instance.m_toastIn;
            rewardSoundOut = ToastManager.Instance.m_toastOut;
        }
    }

    /// <summary>
    /// Unlike the constructor, this reads ToastManager.Instance directly when pSoundClip is null,
    /// so it needs a manager instance in that case.
    /// </summary>
    public static ToastMessageData CreateMessage( string pMessage, string pRewardSprite = null, string pRewardTexturePath = null, AudioPoolClip pSoundClip = null, System.Action pOnComplete = null, int pTotal = 0, int pAmount = 0 )
    {
        return new ToastMessageData()
        {
            message = pMessage,
            rewardSprite = pRewardSprite,
            rewardTexturePath = pRewardTexturePath,
            rewardSoundIn = pSoundClip == null ? ToastManager.Instance.m_toastIn : pSoundClip,
            onComplete = pOnComplete,
            total = pTotal,
            amount= pAmount,
        };
    }
    
    public static ToastMessageData CreateDailyWord(string pCodeWord, string pRawWord, System.Action pOnComplete=null, AudioPoolClip pSound=null )
    {
        ToastMessageData result = new ToastMessageData();

        // The code word goes into message and the raw word into rewardDesc for the Daily layout.
        result.layout = LayoutType.Daily;
        result.message = pCodeWord;
        result.rewardDesc = pRawWord;
        result.onComplete = pOnComplete;
        // Keeps the constructor's default in-sound unless a sound is passed.
        result.rewardSoundIn = pSound == null ? result.rewardSoundIn : pSound;
        result.total = 0;

        return result;
    }

    public static ToastMessageData CreateStoreItem( string pMessage, StoreItem pItem, System.Action pOnComplete = null )
    {
        StoreFront _FrontForItem = StoreManager.Instance.GetStoreFrontByItemId( pItem.ItemId );

        string _RewardIconSprite = null;
        string _RewardIconTexture = null;
        // Clothing items show a texture for a random character, and other items show a sprite
        // name, so only one of the two icon fields is assigned.
        if( _FrontForItem.IsClothing() )
        {
            _RewardIconTexture = pItem.GetClothingItemTexturePath( (int)pItem.GetRandomCharacter().Value );
        }
        else
        {
            _RewardIconSprite = pItem.GetGenericItemSpriteName();
        }

        ToastMessageData result = new ToastMessageData();

        result.layout = LayoutType.Auto;
        result.message = pMessage;
        result.rewardDesc = null;
        result.rewardSprite = _RewardIconSprite;
        result.rewardTexturePath = _RewardIconTexture;
        result.onComplete = pOnComplete;
        result.total = 0;

        return result;
    }
}
