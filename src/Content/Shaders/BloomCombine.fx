float BloomIntensity;
float BaseIntensity;
float BloomSaturation;
float BaseSaturation;
texture Texture;
texture BaseTexture;

sampler BloomSampler = sampler_state
{
    Texture = <Texture>;
};

sampler BaseSampler = sampler_state
{
    Texture = <BaseTexture>;
    MinFilter = Linear;
    MagFilter = Linear;
};

float4 AdjustSaturation(float4 color, float saturation)
{
    float grey = dot(color.rgb, float3(0.3, 0.59, 0.11));
    return lerp(grey, color, saturation);
}

float4 BloomCombinePixelShader(float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 bloom = AdjustSaturation(tex2D(BloomSampler, texCoord), BloomSaturation) * BloomIntensity;
    float4 base = AdjustSaturation(tex2D(BaseSampler, texCoord), BaseSaturation) * BaseIntensity;

    // darken the scene where it blooms, to avoid burning out
    return base * (1 - saturate(bloom)) + bloom;
}

technique BloomCombine
{
    pass P0
    {
        PixelShader = compile ps_2_0 BloomCombinePixelShader();
    }
}
