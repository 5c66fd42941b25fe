// placeholder
float Power;
float DistFactor;
float2 ScreenLightPos;
sampler S:register(s0);
float4 PS(float2 u:TEXCOORD):COLOR{return tex2D(S,u);}
technique GodRays{pass P0{PixelShader=compile ps_2_0 PS();}}
