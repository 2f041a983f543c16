/*
 * Each frame sets the highlight's _Alpha to 0.625 ± 0.375, pulsing between 0.25 and 1.
 */
using UnityEngine;

public class TileHighlight : MonoBehaviour
{
	[SerializeField] Renderer highlightRenderer;
	Material highlightMaterial;

	void Awake()
	{
		highlightMaterial = highlightRenderer.material;
	}

	void Update()
	{
		highlightMaterial.SetFloat("_Alpha", 0.625f + Mathf.Sin(Time.time * 4f) * 0.375f);
	}
}
