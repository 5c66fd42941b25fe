// placeholder
float4x4 World;
float4x4 View;
float4x4 Projection;
float3 EyePosition;
float3 Scale;
float4 tint;
int SmallLightCount;
float4 SmallLightColor[10];
float3 SmallLightPosition[10];
texture Texture;
texture cubeMap;
sampler T=sampler_state{Texture=<Texture>;};
samplerCUBE E=sampler_state{Texture=<cubeMap>;};
void VS(float4 p:POSITION,float2 t:TEXCOORD,out float4 o:POSITION,out float2 u:TEXCOORD){o=mul(mul(mul(p,World),View),Projection);u=t;}
float4 PS(float2 u:TEXCOORD):COLOR{return tex2D(T,u);}
technique Main{pass P0{VertexShader=compile vs_2_0 VS();PixelShader=compile ps_2_0 PS();}}
