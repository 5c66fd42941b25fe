float SampleWeights[15];
float2 SampleOffsets[15];
texture Texture;

sampler TextureSampler = sampler_state
{
    Texture = <Texture>;
    MinFilter = Linear;
    MagFilter = Linear;
    AddressU = Clamp;
    AddressV = Clamp;
};

float4 GaussianBlurPixelShader(float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 c = 0;
    for (int i = 0; i < 15; i++)
        c += tex2D(TextureSampler, texCoord + SampleOffsets[i]) * SampleWeights[i];
    return c;
}

technique GaussianBlur
{
    pass P0
    {
        PixelShader = compile ps_2_0 GaussianBlurPixelShader();
    }
}
