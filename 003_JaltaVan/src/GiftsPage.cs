/*
 * The gifts page of the friends leaderboard screen. Once connected it makes one row (a
 * GiftListTile named GiftEntry_<n>, where the main menu's gift badges point) for each gift the
 * bulletins brought, or shows the NoGifts text. Collecting a gift takes it off the list, its row
 * off the page and its badge off the menus.
 */
using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.Gifting;
using UnityEngine;

public class GiftsPage : SocialPageBase
{
    protected override void OnConnected()
    {
        base.OnConnected();

        List<GiftBulletin> lGifts = SingletonMonoBehaviour<BulletinManager>.Instance.giftList;
        if (lGifts.Count == 0)
        {
            _DisplayError(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.NoGifts));
            return;
        }

        for (int i = 0; i < lGifts.Count; i++)
        {
            GameObject lRow = Instantiate(m_ListTemplate);
            lRow.name = string.Format("GiftEntry_{0}", i);
            Generic.ObjectAttach(lRow.transform, m_FFGrid.transform);
            // The tile loads the sender's picture on itself, so it is active first.
            lRow.SetActive(true);

            EventDelegate lCollect = new EventDelegate(this, "OnCollect");
            lCollect.parameters[0].value = lGifts[i];
            lRow.GetComponent<GiftListTile>().Init(lGifts[i], lCollect);
        }

        m_DragControll.SetActive(true);
        m_ItemTable.Reposition();
        m_LoadingIndicator.SetActive(false);
    }

    private void OnCollect(GiftBulletin lGift)
    {
        SingletonMonoBehaviour<BulletinManager>.Instance.giftList.Remove(lGift);
        Destroy(UIButton.current.GetComponentInParent<GiftListTile>().gameObject);
        UISingletonScreen<MainMenuScreen>.Instance.CreateGiftBadges();
    }
}
