float4x4 View;
float4x4 Projection;
float ViewportHeight;
float CurrentTime;
float Duration;
float DurationRandomness;
float3 Gravity;
float EndVelocity;
float4 MinColor;
float4 MaxColor;
float2 RotateSpeed;
float2 StartSize;
float2 EndSize;
float2 Offset;
texture Texture;

sampler Sampler = sampler_state
{
    Texture = <Texture>;
    MinFilter = Linear;
    MagFilter = Linear;
    AddressU = Clamp;
    AddressV = Clamp;
};

struct VertexShaderOutput
{
    float4 Position : POSITION0;
    float Size : PSIZE0;
    float4 Color : COLOR0;
    float4 Rotation : COLOR1;
};

VertexShaderOutput ParticleVertexShader(float3 position : POSITION0, float3 velocity : NORMAL0,
    float4 random : COLOR0, float time : TEXCOORD0)
{
    VertexShaderOutput output;
    float age = (CurrentTime - time) * (1 + random.x * DurationRandomness);
    float normalizedAge = saturate(age / Duration);

    // velocity goes linearly from its start to EndVelocity times it
    position += velocity * (normalizedAge + (EndVelocity - 1) * normalizedAge * normalizedAge / 2) * Duration;
    position += Gravity * age * normalizedAge;
    output.Position = mul(mul(float4(position, 1), View), Projection);
    output.Position.xy += Offset * output.Position.w;

    float size = lerp(lerp(StartSize.x, StartSize.y, random.y), lerp(EndSize.x, EndSize.y, random.y), normalizedAge);
    output.Size = size * Projection._m11 / output.Position.w * ViewportHeight / 2;

    output.Color = lerp(MinColor, MaxColor, random.z);
    output.Color.a *= normalizedAge * (1 - normalizedAge) * (1 - normalizedAge) * 6.7;

    float rotation = lerp(RotateSpeed.x, RotateSpeed.y, random.w) * age;
    output.Rotation = float4(cos(rotation), -sin(rotation), sin(rotation), cos(rotation)) * 0.5 + 0.5;
    return output;
}

float4 ParticlePixelShader(float4 color : COLOR0, float4 rotation : COLOR1, float2 texCoord : TEXCOORD0) : COLOR0
{
    texCoord = mul(texCoord - 0.5, float2x2(rotation * 2 - 1)) + 0.5;
    return tex2D(Sampler, texCoord) * color;
}

technique Particles
{
    pass P0
    {
        VertexShader = compile vs_2_0 ParticleVertexShader();
        PixelShader = compile ps_2_0 ParticlePixelShader();
    }
}
