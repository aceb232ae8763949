using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;


#if UNITY_STANDALONE
using Ookii.Dialogs.Unity;
using Rect = UnityEngine.Rect;
#endif

public class ShopMng : MonoBehaviour {
    
    public static ShopMng Instance;
    
    private string steamCurrency = "";
    public string SteamCurrency
    {
        get { return steamCurrency; }
    }

    private List<int> alreadyBoughtLDs;
    public List<int> AlreadyBoughtLDs
    {
        get { return alreadyBoughtLDs; }
        set { alreadyBoughtLDs = value; }
    }

    public ShopMng() 
    {
        Instance = this;
    }
    
    // Use this for initialization
    protected void Start () 
    {
    }

    #region Card packs
    public void InitPurchaseManager()
    {
    }

    public void LoadCardsPacks(Action<List<CardsPack>, PromoGauge, SkinGauge, List<ShopBundle>, ImmortalLottery, List<AcuteProduct>> cb)
    {
        API.DoSingleApiCall(new APICall("shop.packs", null, (data, errors) =>
        {
            if (errors != null && errors.HasErrors()) 
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }
            
            var packs = new List<CardsPack>();
            var packsDataList = data.Get("Packs") as List<object>;
            foreach (var data1 in packsDataList!)
            {
                var pack = new CardsPack(new Data(data1));
                packs.Add(pack);
            }
            
            PromoGauge promoGauge = null;
            if (data.Exist("PromoGauge") && data.Get("PromoGauge") != null)
            {
                promoGauge = new PromoGauge(data.GetData("PromoGauge"));
            }
            
            SkinGauge chromafluxGauge = null;
            if (data.Exist("SkinGauge") && data.Get("SkinGauge") != null)
            {
                chromafluxGauge = new SkinGauge(data.GetData("SkinGauge"));
            }
            
            List<ShopBundle> bundles = new List<ShopBundle>();
            List<object> bundlesDataList = data.Get("ShopBundles") as List<object>;
            foreach (object item in bundlesDataList)
            {
                bundles.Add(new ShopBundle(new Data(item)));
            }
            
            ImmortalLottery immortalLottery = null;
            if (data.Exist("ILELottery") && data.Get("ILELottery") != null)
            {
                immortalLottery = new ImmortalLottery(data.GetData("ILELottery"));
            }
            
            cb?.Invoke(packs.OrderByDescending(x => x.IsStarter).ToList(), promoGauge, chromafluxGauge, bundles, immortalLottery, null);
        }, null, false));
    }

    public void HasPromoGauge(GameObject caller, Action<bool> cb)
    {
        API.DoSingleApiCall(new APICall("shop.hasPromoGauge", null, (data, errors) =>
        {
            if (errors != null && errors.HasErrors()) 
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }
            
            if (caller != null)
            {
                cb?.Invoke(data.Get<bool>("hasPromoGauge"));
            }
        }, null, false));
    }
    
    public void OpenPromoGaugeReward(Action<object, PromoGauge> cb)
    {
        API.DoSingleApiCall(new APICall("shop.purchasePromo", null, (data, errors) =>
        {
            if (errors != null && errors.HasErrors()) 
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }
            
            PromoGauge promoGauge = null;
            if (data.Exist("PromoGauge") && data.Get("PromoGauge") != null)
            {
                promoGauge = new PromoGauge(data.GetData("PromoGauge"));
            }

            cb?.Invoke(data.Get("Rewards"), promoGauge);
        }, null, false));
    }

    public void OpenChromafluxReward(Action<object, SkinGauge> cb)
    {
        API.DoSingleApiCall(new APICall("shop.purchaseSkinGauge", null, (data, errors) =>
        {
            if (errors != null && errors.HasErrors()) 
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }
            
            SkinGauge chromafluxGauge = null;
            if (data.Exist("SkinGauge") && data.Get("SkinGauge") != null)
            {
                chromafluxGauge = new SkinGauge(data.GetData("SkinGauge"));
            }

            cb?.Invoke(data.Get("Rewards"), chromafluxGauge);
        }, null, false));
    }

    public void LoadMarketOffers(Action<List<MarketOffer>> cb)
    {
        API.DoSingleApiCall(new APICall("market.dailyShopSales", null, (data, errors) =>
        {
            if (errors != null && errors.HasErrors()) 
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }

            var offers = new List<MarketOffer>();
            if (data.Exist("Sales") && data.Get("Sales") != null)
            {
                var offersData = data.Get("Sales") as List<object>;
                foreach (var offerData in offersData!)
                {
                    var innerData = new Data(offerData);
                    var card = new Card(innerData.GetData("character"));
                    var offer = new MarketOffer(innerData, card);
                    offers.Add(offer);
                }
            }

            cb?.Invoke(offers);
        }, null, false));
    }
    
    public void LoadLegendaryOffers(Action<List<LegendaryOfferCard>> cb)
    {
        API.DoSingleApiCall(new APICall("shop.dailyLds", null, (data, errors) =>
        {
            if (errors != null && errors.HasErrors()) 
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }

            var offers = new List<LegendaryOfferCard>();
            if (data.Exist("Characters") && data.Get("Characters") != null)
            {
                var offersData = data.Get("Characters") as List<object>;
                foreach (var offerData in offersData!)
                {
                    var innerData = new Data(offerData);
                    var offer = new LegendaryOfferCard(innerData);
                    offers.Add(offer);
                }
            }

            alreadyBoughtLDs = new List<int>();
            if (data.Exist("alreadyBoughtIDs") && data.Get("alreadyBoughtIDs") != null)
            {
                var alreadyBoughtLDsData = data.Get("alreadyBoughtIDs") as List<object>;
                foreach (var id in alreadyBoughtLDsData)
                {
                    alreadyBoughtLDs.Add(Convert.ToInt32(id));
                }
            }
            
            cb?.Invoke(offers);
        }, null, false));
        
    }

    public void BuyLegendaryOffer(int id, Action<List<Reward>> cb, Action failedCb)
    {
        const string apiAction = "shop.purchaseDailyLd";
        var parameters = new Dictionary<string, object>
        {
            { "id", id }
        };
        API.DoSingleApiCall(new APICall(apiAction, parameters, (data, errors) =>
        {
            if (errors != null && errors.HasErrors()) 
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                failedCb?.Invoke();
                return;
            }

            alreadyBoughtLDs.Add(id);

            var rewards = new List<Reward>();
            if (data.Exist("Rewards") && data.Get("Rewards") != null)
            {
                var rewardsDataList = data.Get("Rewards") as List<object>;
                foreach (var item in rewardsDataList!)
                {
                    rewards.Add(new Reward(new Data(item)));
                }
            }
            
            if (data.Exist("Player") && data.Get("Player") != null)
            {
                PlayerMng.Instance.UpdatePlayer(data.GetData("Player"));
            }
            
            cb?.Invoke(rewards);
        }, null, false));
    }
        
    public void LoadCreditsOffers(Action<List<AcuteProduct>> cb)
    {
        var tempBundles = new List<AcuteProduct>();
        cb?.Invoke(tempBundles);
    }

    public void BuyPack(CardsPack pack, int amount, List<Clan> selectedClans = null, Action<PromoGauge, SkinGauge, ImmortalLottery> cb = null, Action failedCb = null)
    {
        List<int> clansArrIDs = null;
        if (selectedClans != null)
        {
            clansArrIDs = new List<int>();
            foreach (var v in selectedClans)
            {
                clansArrIDs.Add(v.ID);
            }
        }

        const string apiAction = "shop.purchasePack";
        var parameters = new Dictionary<string, object>
        {
            { "id", pack.ID },
            { "selectedClanIDs", clansArrIDs },
            { "amount", amount }
        };
        API.DoSingleApiCall(new APICall(apiAction, parameters, (data, errors) =>
        {
            if (errors != null && errors.HasErrors()) 
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                failedCb?.Invoke();
                return;
            }

            if (pack.Cost >= 20)
            {
                SettingsMng.HAS_OPENED_PACK = true;
            }

            FirebaseMng.Instance.LogEvent("spend_credits", new Dictionary<string, object>
            {
                { "type", "pack" },
                { "item_name", pack.Name },
                { "quantity", amount },
                { "spent", pack.Cost * amount }
            });

            if (data.Exist("Player")) 
            {
                PlayerMng.Instance.Player.SetData(data.GetData("Player"));    
            }
            
            var cards = new List<object>();
            foreach (var item in (data.Get("Rewards") as List<object>)!)
            {
                foreach (var cardItem in (item as List<object>)!)
                {
                    cards.Add(cardItem);
                }
            }
            RewardsView.Instance.ShowRewards(cards, null, true);
            
            PromoGauge promoGauge = null;
            if (data.Exist("PromoGauge") && data.Get("PromoGauge") != null)
            {
                promoGauge = new PromoGauge(data.GetData("PromoGauge"));
            }
            
            SkinGauge chromafluxGauge = null;
            if (data.Exist("SkinGauge") && data.Get("SkinGauge") != null)
            {
                chromafluxGauge = new SkinGauge(data.GetData("SkinGauge"));
            }
            
            ImmortalLottery immortalLottery = null;
            if (data.Exist("ILELottery") && data.Get("ILELottery") != null)
            {
                immortalLottery = new ImmortalLottery(data.GetData("ILELottery"));
            }
            
            cb?.Invoke(promoGauge, chromafluxGauge, immortalLottery);
        }, null, false));
    }

    #endregion

    #region In app purchase methods

    private void OnPurchaseCreditsSuccess(AcuteProduct product, UnityEngine.Purchasing.Product productUnity)
    {
        Debug.LogError("PLATFORM ISN'T SUPPORTED FOR IN APP PURCHASE");
    }
    private void OnPurchaseCreditsFailed(string productId, string error)
    {
        Debug.LogError("Error during purchase process of " + productId + ". ERROR : " + error);
    }

    public void ValidatePurchaseSuccess(Data data, ErrorsData errors, Product product)
    {
        if (errors != null && errors.HasErrors()) 
        {
            GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            return;
        }

        var creditsToAdd = 0L;

        if (data.Exist("Rewards") && data.Get("Rewards") != null)
        {
            var rewardsDataList = data.Get("Rewards") as List<object>;
            foreach (var item in rewardsDataList!)
            {
                var reward = new Reward(new Data(item));

                if (reward.Type.ToLower().Equals("credits"))
                {
                    creditsToAdd = reward.Value;
                }
            }
        }

        if (data.Exist("Player")) 
        {
            PlayerMng.Instance.Player.SetData(data.GetData("Player"));    
        }
        
        if (HomeScene.Instance != null && HomeScene.Instance.ShopView.isActiveAndEnabled && creditsToAdd > 0)
        {
            HomeScene.Instance.ShopView.ShowCreditsIncreaseAnimation(PlayerMng.Instance.Player.Credits - creditsToAdd, PlayerMng.Instance.Player.Credits);
        }
    }
    
    public void ValidateBundlePurchaseSuccess(Data data, ErrorsData errors, Product product)
    {
        if (errors != null && errors.HasErrors()) 
        {
            GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            return;
        }
        
        PlayerMng.Instance.LoadPlayer(gameObject, () =>
        {
            if (HomeScene.Instance != null && HomeScene.Instance.ShopView.isActiveAndEnabled)
            {
                HomeScene.Instance.ShopView.RefreshMoney();
                HomeScene.Instance.ShopView.LoadPacks();
            }
        }, false);

        if (data.Exist("Rewards"))
        {
            var rewards = data.Get("Rewards");
            RewardsView.Instance.ShowRewards(rewards, null, false);
        }
    }
    
    private void ValidatePurchaseFailed(string error)
    {
        GenericPopupView.Instance.Show(T._("Error"), T._("An error occured while purchasing credits, please contact customer support if the payment processed"));
    }

    private void ValidateBundlePurchaseFailed(string error)
    {
        GenericPopupView.Instance.Show(T._("Error"), T._("An error occured while purchasing bundle, please contact customer support if the payment processed"));
    }
    
    #endregion
}
