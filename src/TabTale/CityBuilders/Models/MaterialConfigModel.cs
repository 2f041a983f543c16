namespace TabTale.CityBuilders
{
    public class MaterialConfigData : IConfigData
    {
        public string id;
        public int reward;
    }

    // Materials and tools by element name (GroundElementType / AirElementType); reward is the restock a rewarded video grants.
    public class MaterialConfigModel : ConfigModel<MaterialConfigData>
    {
        public MaterialConfigData GetMaterialConfig(string name)
        {
            foreach (MaterialConfigData material in _configs)
            {
                if (material.id == name)
                {
                    return material;
                }
            }
            return null;
        }
    }
}
