float BloomThreshold;
texture Texture;

sampler TextureSampler = sampler_state
{
    Texture = <Texture>;
};

float4 BloomExtractPixelShader(float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 c = tex2D(TextureSampler, texCoord);
    return saturate((c - BloomThreshold) / (1 - BloomThreshold));
}

technique BloomExtract
{
    pass P0
    {
        PixelShader = compile ps_2_0 BloomExtractPixelShader();
    }
}
