// placeholder
float4x4 World;
float4x4 View;
float4x4 Projection;
float MaxHairLength;
float CurrentLayer;
float3 Displacement;
float3 Rotation;
int SmallLightCount;
float4 SmallLightColor[10];
float3 SmallLightPosition[10];
texture FurTexture;
texture FurColorTexture;
texture Texture;
sampler F=sampler_state{Texture=<FurTexture>;};
sampler C=sampler_state{Texture=<FurColorTexture>;};
sampler T=sampler_state{Texture=<Texture>;};
void VS(float4 p:POSITION,float2 t:TEXCOORD,out float4 o:POSITION,out float2 u:TEXCOORD){o=mul(mul(mul(p,World),View),Projection);u=t;}
float4 PS(float2 u:TEXCOORD):COLOR{return tex2D(T,u);}
technique Fur{pass P0{VertexShader=compile vs_2_0 VS();PixelShader=compile ps_2_0 PS();}}
