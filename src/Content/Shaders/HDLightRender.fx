// placeholder
float4x4 World;
float4x4 View;
float4x4 Projection;
float3 Scale;
float4 tint;
texture Texture;
sampler T=sampler_state{Texture=<Texture>;};
void VS(float4 p:POSITION,float2 t:TEXCOORD,out float4 o:POSITION,out float2 u:TEXCOORD){o=mul(mul(mul(p,World),View),Projection);u=t;}
float4 PS(float2 u:TEXCOORD):COLOR{return tex2D(T,u);}
technique Light{pass P0{VertexShader=compile vs_2_0 VS();PixelShader=compile ps_2_0 PS();}}
