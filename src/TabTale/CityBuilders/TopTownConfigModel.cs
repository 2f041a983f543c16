/*
 * Looks up town configs by id through a dictionary built lazily from _configs on the first request
 * and never rebuilt afterward. The index-based getters turn the index into a string id and read
 * one field. For an unknown id GetTopTownConfig returns null, and the getters then throw when they
 * dereference it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace TabTale.CityBuilders
{
	public class TopTownConfigModel : ConfigModel<TopTownConfigData>
	{
		private Dictionary<string, TopTownConfigData> _cache;
		
		public TopTownConfigModel()
		{
		}
		
		public TopTownConfigData GetTopTownConfig(string id)
		{
			if(_cache == null) InitCache();
			if(_cache.ContainsKey(id)) return _cache[id];
			return null;
		}

		public List<string> GetGroundData(int index)
		{
			TopTownConfigData data = GetTopTownConfig(index.ToString());
			return data.ground;
		}

		public List<string> GetAirData(int index)
		{
			TopTownConfigData data = GetTopTownConfig(index.ToString());
			return data.air;
		}

		public Dictionary<string,Color32> GetColorData(int index)
		{
			TopTownConfigData data = GetTopTownConfig(index.ToString());
			// Expects at least two colours, with index 0 as light and 1 as dark.
			return new Dictionary<string, Color32>()
			{
				{"light", data.color[0]},
				{"dark", data.color[1]},
			};
		}

		public float GetRotation(int index)
		{
			TopTownConfigData data = GetTopTownConfig(index.ToString());
			return data.rotation;
		}

		private void InitCache()
		{
			_cache = new Dictionary<string, TopTownConfigData>();
			foreach(TopTownConfigData item in _configs)
			{
				// Dictionary.Add throws on a duplicate id, so config ids must be unique.
				_cache.Add(item.id, item);
			}
		}

	}
}
