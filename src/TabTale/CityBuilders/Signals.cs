/*
 * Declares the game's signals as empty subclasses of the signal library's Signal types. The type
 * parameters fix each signal's payload. Each one is a concrete BaseSignal subclass in this
 * assembly, so CityBuildersContext binds it as a singleton: every injection of a type shares one
 * instance and its listeners. Some, such as RequestRewardedAdsSignal or LoadingBeginSignal, also
 * run a command bound to them there.
 */
using System.Collections.Generic;
using UnityEngine;
using strange.extensions.signal.impl;

namespace TabTale
{
    // Ads, purchases and scene loading.
    public class RequestRewardedAdsSignal : Signal<GameElementData> { }
    public class RewardedAdWillShowSignal : Signal { }
    public class RewardedAdClosedSignal : Signal<bool> { }                          // success
    public class RewardedAdResultSignal : Signal<bool, GameElementData> { }         // watched, reward
    public class RewardedAdReadySignal : Signal<bool> { }                           // an ad is ready
    public class RequestInterstitialSignal : Signal { }
    public class RequestRestoreSignal : Signal { }
    /// <summary>
    /// No command is bound to this signal in the context, so only its listeners react to a finished
    /// purchase.
    /// </summary>
    public class IAPPurchaseDoneSignal : Signal<PurchaseIAPResult> { }
    public class LoadingBeginSignal : Signal { }
    public class LoadingCompleteSignal : Signal { }

    // Device notifications (UTNotificationService).
    public class NotificationClickedSignal : Signal<NotificationData> { }
    public class NotificationsReceivedSignal : Signal<List<NotificationData>> { }
}

namespace TabTale.CityBuilders
{
    // Tool, decoration and reward selection.
    public class ElementClickedSignal : Signal<GroundElementType> { }
    public class AirElementClickedSignal : Signal<AirElementType> { }
    /// <summary>
    /// RewardButtonView dispatches this with the stored item type when its slot is tapped, and with
    /// Empty once the last surprise building has been placed.
    /// </summary>
    public class RewardClickedSignal : Signal<RewardItemType> { }
    public class AirElementDrawerClickedSignal : Signal<bool> { }                   // drawer is now open
    public class ElementConsumedSignal : Signal<GroundElementType> { }
    public class AirElementConsumedSignal : Signal<AirElementType> { }
    public class AirElementConsumedOnLoadSignal : Signal<AirElementType> { }
    /// <summary>
    /// RewardButtonView handles each dispatch by adding one rate-us satisfaction point and lowering
    /// the slot's quantity by one while it is above zero.
    /// </summary>
    public class RewardConsumedSignal : Signal<RewardItemType> { }
    /// <summary>
    /// In RewardButtonView a non-Empty type replaces the stored reward type, while Empty keeps it;
    /// either way the present becomes ready.
    /// </summary>
    public class RewardReadySignal : Signal<RewardItemType> { }
    public class RecipeDiscoveredSignal : Signal<Recipe> { }

    // Buildings, tiles and the sky.
    public class NewBuildingSignal : Signal<BuildingView> { }
    public class ConstructedBuildingSignal : Signal<BuildingView> { }
    public class DestroyedBuildingSignal : Signal<BuildingView> { }
    public class TileClickedSignal : Signal<TileView> { }
    public class NewAirObjectSignal : Signal<AirObjectView> { }
    public class DestroyedAirObjectSignal : Signal<AirObjectView> { }

    // Thought bubbles.
    public class ThoughtBubbleClickedSignal : Signal<ThoughtBubbleView> { }
    public class ThoughtBubbleTimeoutSignal : Signal<ThoughtBubbleView> { }
    public class ThoughtBubbleFulfilledSignal : Signal<ThoughtBubbleView> { }

    // Input.
    public class ScreenBeganDragSignal : Signal { }
    public class ScreenDraggedSignal : Signal<Vector2> { }                          // drag delta
    public class ScreenEndedDragSignal : Signal<float> { }                          // last horizontal drag delta
    public class ScreenScrollSignal : Signal<Vector2> { }                           // scroll delta
    public class PinchStartSignal : Signal { }
    public class PinchEndSignal : Signal { }

    // Weather, day and night, events.
    public class RainStartSignal : Signal { }
    public class RainStopSignal : Signal<bool> { }                                  // immediately
    public class DayStartSignal : Signal { }
    public class NightStartSignal : Signal { }
    public class DiscoStartSignal : Signal { }
    public class DiscoStopSignal : Signal { }
    public class HappinessCollectedSignal : Signal { }
    public class TutorialStepCompletedSignal : Signal<int> { }                      // step number
}
