float4x4 World;
float4x4 View;
float4x4 Projection;
texture CubeTexture;

samplerCUBE CubeSampler = sampler_state
{
    Texture = <CubeTexture>;
    MinFilter = Linear;
    MagFilter = Linear;
    AddressU = Clamp;
    AddressV = Clamp;
};

struct VertexShaderOutput
{
    float4 Position : POSITION0;
    float3 Direction : TEXCOORD0;
};

VertexShaderOutput SkyBoxVertexShader(float4 position : POSITION0)
{
    VertexShaderOutput output;
    output.Position = mul(mul(mul(position, World), View), Projection);
    output.Direction = position.xyz;
    return output;
}

float4 SkyBoxPixelShader(float3 direction : TEXCOORD0) : COLOR0
{
    return texCUBE(CubeSampler, direction);
}

technique SkyBox
{
    pass P0
    {
        VertexShader = compile vs_2_0 SkyBoxVertexShader();
        PixelShader = compile ps_2_0 SkyBoxPixelShader();
    }
}
