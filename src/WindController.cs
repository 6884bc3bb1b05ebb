/*
 * Pushes wind settings to global shader floats every frame and on each inspector change, in edit
 * mode as well as play mode. Strengths scale with the WindZone's main wind, the multiplier and a
 * campaign factor. Speeds scale by speedMultiplier alone, and amplitude and swinging values pass
 * through unchanged. The combined strength is also published in a static field.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WindController : MonoBehaviour {
    public WindZone windZone;

    /// <summary>
    /// This field is static, so with several controllers the last one to update wins.
    /// </summary>
    public static float CurrentStrength;

    /// <summary>
    /// Turns windMain into shader-sized weights: windMain 1 at multiplier 1 gives a modifier of
    /// 0.01.
    /// </summary>
    const float WEIGHT_SCALE = .01f;

    [Space]
    [Range(0,2)] public float windZoneMultiplier = 1f;
    public float speedMultiplier = 1f;

    [Space]
    public AnimationCurve strengthCurve = AnimationCurve.Constant(0f, 1f, 1f);

    // Exposed parameters:

    [Header("Branches")]

    [Range(0f, 10f)] public float branchSpeed = 0.33f;
    [Range(0f, 10f)] public float branchStrength = 0.5f;
    [Range(0f, 5f)] public float branchAmplitude = 14;

    [Header("Trunk motion")]

    [Range(0f, 10f)] public float trunkSpeed = 3f;
    [Range(0f, 10f)] public float trunkStrength = 4f;

    [Header("Plants/flowers")]

    [Range(0f, 50f)] public float foliageSpeed = 50f;
    [Range(0f, 10f)] public float foliageGlobalStrength = .2f;
    [Range(0f, 10f)] public float foliageLocalStrength = .2f;
    [Range(0f, 5f)] public float foliageAmplitude = 14;
    [Range(0f, .99f)] public float foliageSwinging = 0.5f;

    [Header("Grass")]

    [Range(0f, 40f)] public float grassSpeed = .75f;
    [Range(0f, 10f)] public float grassGlobalStrength = 0.6f;
    [Range(0f, 10f)] public float grassLocalStrength = 0.6f;
    [Range(.1f, 10f)] public float grassAmplitude = 3;
    [Range(0f, .99f)] public float grassSwinging = 0.5f;

    // Shader global parameter names:

    private const string _WindStrength = "_WindStrength";
    private const string _WindLocalTreeStrength = "_WindLocalTreeStrength";
    private const string _WindGlobalTreeStrength = "_WindGlobalTreeStrength";
    private const string _FoliageGlobalWindStrength = "_FoliageGlobalWindStrength";
    private const string _FoliageLocalWindStrength = "_FoliageLocalWindStrength";
    private const string _GrassGlobalWindStrength = "_GrassGlobalWindStrength";
    private const string _GrassLocalWindStrength = "_GrassLocalWindStrength";
    private const string _WindLocalTreeFreq = "_WindLocalTreeFreq";
    private const string _FoliageWindFreq = "_FoliageWindFreq";
    private const string _GrassWindFreq = "_GrassWindFreq";
    private const string _WindLocalTreeSpeed = "_WindLocalTreeSpeed";
    private const string _WindGlobalTreeMotionSpeed = "_WindGlobalTreeMotionSpeed";
    private const string _FoliageWindSpeed = "_FoliageWindSpeed";
    private const string _GrassLocalWindSpeed = "_GrassLocalWindSpeed";
    private const string _FoliageWindSwinging = "_FoliageWindSwinging";
    private const string _GrassWindSwinging = "_GrassWindSwinging";
    private float modifier;
    private float reducedWindModifier;

    private void OnValidate() 
    {
        SetShaderParameters();
    }

    private void Update() 
    {
        SetShaderParameters();
    }

    /// <summary>
    /// Returns 0 in the SeasonsGreetings campaign, which zeroes grass, foliage and the global wind
    /// strength; otherwise returns 1.
    /// </summary>
    public float CampaignRatio
    {
        get
        {
            if(GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
                return 0;
            else 
                return 1;
        }
    }

    public float ReducedWindRatio = 0.5f;
    /// <summary>
    /// In SeasonsGreetings, trees keep ReducedWindRatio (0.5 by default) of their sway instead of
    /// stopping. Only the branch and trunk strengths use this ratio.
    /// </summary>
    public float ReducedCampaignRatio
    {
        get
        {
            if(GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
                return ReducedWindRatio;
            else 
                return 1;
        }
    }

    private void SetShaderParameters()
    {
        // Without a WindZone nothing is written, so the globals keep whatever values were set
        // last.
        if(!windZone)
            return;
        modifier = windZone.windMain * windZoneMultiplier * WEIGHT_SCALE * CampaignRatio;
        // Example with windMain 1 and multiplier 1 in SeasonsGreetings: modifier is 0,
        // reducedWindModifier is 0.005 and CurrentStrength is 0.
        reducedWindModifier = windZone.windMain * windZoneMultiplier * WEIGHT_SCALE * ReducedCampaignRatio;
        CurrentStrength = windZone.windMain * windZoneMultiplier * CampaignRatio;
        
        Shader.SetGlobalFloat(_WindStrength, CurrentStrength);
        Shader.SetGlobalFloat(_WindLocalTreeStrength, branchStrength * reducedWindModifier);
        // Trunk strength applies WEIGHT_SCALE a second time. Outside SeasonsGreetings with
        // windMain 1, trunkStrength 4 gives 4 × 0.01 × 0.01 = 0.0004, against 0.5 × 0.01 = 0.005
        // for branches.
        Shader.SetGlobalFloat(_WindGlobalTreeStrength, trunkStrength * reducedWindModifier * WEIGHT_SCALE);

        Shader.SetGlobalFloat(_FoliageGlobalWindStrength, foliageGlobalStrength * modifier);
        Shader.SetGlobalFloat(_FoliageLocalWindStrength, foliageLocalStrength * modifier);
        Shader.SetGlobalFloat(_GrassGlobalWindStrength, grassGlobalStrength * modifier);
        Shader.SetGlobalFloat(_GrassLocalWindStrength, grassLocalStrength * modifier);

        // The amplitude fields feed the shader frequency globals as they are, unaffected by wind
        // strength or campaign.
        Shader.SetGlobalFloat(_WindLocalTreeFreq, branchAmplitude);
        Shader.SetGlobalFloat(_FoliageWindFreq, foliageAmplitude);
        Shader.SetGlobalFloat(_GrassWindFreq, grassAmplitude);

        // Speeds scale only by speedMultiplier, so they stay nonzero even when the campaign ratio
        // zeroes the strengths.
        Shader.SetGlobalFloat(_WindLocalTreeSpeed, branchSpeed * speedMultiplier);
        Shader.SetGlobalFloat(_WindGlobalTreeMotionSpeed, trunkSpeed * speedMultiplier);
        Shader.SetGlobalFloat(_FoliageWindSpeed, foliageSpeed * speedMultiplier);
        Shader.SetGlobalFloat(_GrassLocalWindSpeed, grassSpeed * speedMultiplier);
        
        Shader.SetGlobalFloat(_FoliageWindSwinging, foliageSwinging * 1);
        Shader.SetGlobalFloat(_GrassWindSwinging, grassSwinging * 1);
    }
}
