using System;
using UnityEngine;

namespace TabTale.CityBuilders
{
    // Keeps what the player has picked to place: a ground tool, an air element or a reward item.
    // Picking one kind clears the other two; picking Empty clears only its own kind.
    public class ElementSelector
    {
        [Inject]
        public ElementClickedSignal elementClickedSignal { get; set; }

        [Inject]
        public AirElementClickedSignal airElementClickedSignal { get; set; }

        [Inject]
        public RewardClickedSignal rewardClickedSignal { get; set; }

        // The "get free" banner of the tool or decoration that last ran out.
        public GameObject lastDepletedObj { get; set; }

        private GroundElementType selectedElement = GroundElementType.Empty;
        private AirElementType selectedAirElement = AirElementType.Empty;
        private RewardItemType selectedRewardItem = RewardItemType.Empty;

        [PostConstruct]
        public void Init()
        {
            elementClickedSignal.AddListener(OnElementClicked);
            airElementClickedSignal.AddListener(OnAirElementClicked);
            rewardClickedSignal.AddListener(OnRewardClicked);
        }

        public GroundElementType GetSelectedElement()
        {
            return selectedElement;
        }

        public bool IsElementSelected()
        {
            return selectedElement != GroundElementType.Empty;
        }

        public AirElementType GetSelectedAirElement()
        {
            return selectedAirElement;
        }

        public bool IsAirElementSelected()
        {
            return selectedAirElement != AirElementType.Empty;
        }

        public RewardItemType GetSelectedRewardItem()
        {
            return selectedRewardItem;
        }

        public bool IsRewardItemSelected()
        {
            return selectedRewardItem != RewardItemType.Empty;
        }

        private void OnElementClicked(GroundElementType type)
        {
            selectedElement = type;
            if (type != GroundElementType.Empty)
            {
                selectedAirElement = AirElementType.Empty;
                selectedRewardItem = RewardItemType.Empty;
            }
        }

        private void OnAirElementClicked(AirElementType type)
        {
            selectedAirElement = type;
            if (type != AirElementType.Empty)
            {
                selectedElement = GroundElementType.Empty;
                selectedRewardItem = RewardItemType.Empty;
            }
        }

        private void OnRewardClicked(RewardItemType type)
        {
            selectedRewardItem = type;
            if (type != RewardItemType.Empty)
            {
                selectedElement = GroundElementType.Empty;
                selectedAirElement = AirElementType.Empty;
            }
        }

        // Card rewards carry the name of the ground or air element they give; reward buildings
        // (numbers without a name) and the Empty value convert to nothing.
        public static bool IntersectsWithGround(RewardItemType type)
        {
            return type != RewardItemType.Empty && Enum.IsDefined(typeof(GroundElementType), type.ToString());
        }

        public static GroundElementType ConvertToGround(RewardItemType type)
        {
            return IntersectsWithGround(type) ? (GroundElementType)Enum.Parse(typeof(GroundElementType), type.ToString()) : GroundElementType.Empty;
        }

        public static bool IntersectsWithAir(RewardItemType type)
        {
            return type != RewardItemType.Empty && Enum.IsDefined(typeof(AirElementType), type.ToString());
        }

        public static AirElementType ConvertToAir(RewardItemType type)
        {
            return IntersectsWithAir(type) ? (AirElementType)Enum.Parse(typeof(AirElementType), type.ToString()) : AirElementType.Empty;
        }
    }
}
