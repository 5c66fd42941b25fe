/*
 * Builds, animates, draws and stores a decorated fur-shaded tree of 11 levels with four branches
 * each, where every branch carries three ornament spots and three light spots. LoadContent loads
 * the models, finds the tree's meshes by name and calls generateNewTree, which places branches and
 * spots and then derives each spot's nearest-light list and its left/right/up/down neighbour
 * links. Update steps the branch and ornament springs, starts random wind gusts, emits snow from
 * moving branches and switches blinking and flip-flop lights. Draw renders the trunk and branches,
 * ornaments, lights, highlighted spots and the top star in that order. Save and Load write and
 * read the same binary field order, and Load fills branch objects that generateNewTree must
 * already have created.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace ChristTree
{
    /// <summary>
    /// Owns the branch array and all per-spot state; the branch at index i sits on level i /
    /// BRANCHES_PER_LEVEL, so index 9 is the second branch of level 2.
    /// </summary>
    public class TheTree
    {
        /// <summary>
        /// With four branches per level this gives 44 branches, the size of the branches array and
        /// the range walked by every per-branch loop.
        /// </summary>
        public const int LEVELS = 11;
        public const int BRANCHES_PER_LEVEL = 4;
        /// <summary>
        /// Read by DrawHotSpots: BALLS outlines every ornament spot, LIGHTS every light spot, ALL
        /// both, and NONE only selected spots.
        /// </summary>
        public enum ForceShowHotSpots { NONE = 0, LIGHTS, BALLS, ALL } //driven by menu toggling

        /// <summary>
        /// The eight names line up by position with the eight DecorationType values, so a type cast
        /// to int indexes its display name.
        /// </summary>
        public static string[] DecorationNames = {"Ball", "Diamond", "Tear", "Ball 2", "Star", "Normal", "Blinking", "FlipFlop"};
        //decoration types
        public enum DecorationType { BALL = 0, DIAMOND, DIAMOND_TEAR, BALL_HOLE, STAR, LIGHT, LIGHT_BLINK, LIGHT_FLIP_FLOP };
        /// <summary>
        /// One class serves both ornament spots and light spots; isLight, type and the array the
        /// object sits in tell them apart.
        /// </summary>
        [Serializable]
        public class GlassBall
        {
            public string Name;
            public bool IsHanging; //decoration added to the spot
            public Color BallColor; //norva do dekorace
            /// <summary>
            /// Mass last put on the spot; addGlassBall and addLight take it back off the parent
            /// spring before adding the new mass, so replacing a decoration does not pile up
            /// weight.
            /// </summary>
            public float Weight;
            public float Scale;
            /// <summary>
            /// Per-spot spring; Update feeds its X into the spot's displacement matrix while the
            /// spot holds a decoration.
            /// </summary>
            public Spring spring;
            /// <summary>
            /// Centre and radius are copied from the spot mesh's own bounding sphere, so they are
            /// in mesh space; picking and drawing move them with the branch displacement and
            /// PositionMatrix.
            /// </summary>
            public BoundingSphere hotSpot; //souradnice navidecku kvuli vyzdvizeni a nasledne dodatecne manipulaci
            /// <summary>
            /// Built by createNewMatrix from the spot mesh's bone, the level height, the branch
            /// angle and the level slope.
            /// </summary>
            public Matrix PositionMatrix; //matice kvuli manipulacim kolem stromu
            public Matrix RotationMatrix; //ta se bude hodit snad pouze kdyz dostane dekoraci
            public int ParentIndex;
            public bool Selected;
            /// <summary>
            /// Rest position of the spot centre, without spring displacement; used for the
            /// distances in calculateNeightbourLights and the nearest-spot search for up and down
            /// moves.
            /// </summary>
            public Vector3 WorldPosition; //pozice kulicky
            /// <summary>
            /// Ten rows of (branch index, light index) for the nearest hanging lights, nearest
            /// first; a row of -1 ends the list.
            /// </summary>
            public int[,] NeighbourLights;
            public DecorationType type;
            /// <summary>
            /// Rotation derived from the spot's spring, applied between the branch displacement and
            /// PositionMatrix when ornaments are drawn.
            /// </summary>
            public Matrix displacement;
            public Branch Parent;
            public Vector3 Direction; // smer od osy do kuciky (protoze kulicky nejsou na prime ase (maji uhel), tak se to hodi pro vypocet
            public bool IsOn; //jen rozsviceni pro svetyla!
            public bool isLight; //pokud bude 'true', tak je to svetylko
            /// <summary>
            /// Navigation links set by recalculateHotSpots; up is null on the top level and down is
            /// null on the bottom level.
            /// </summary>
            public GlassBall nextSpotLeft;
            public GlassBall nextSpotUp;
            public GlassBall nextSpotRight;
            public GlassBall nextSpotDown;
            /// <summary>
            /// Position 0 to 2 inside the branch's glassBalls or lights array; left and right moves
            /// use it to step to the neighbouring spot or branch.
            /// </summary>
            public int Index;
        };
        /// <summary>
        /// Length of the shader light arrays and of every NeighbourLights list.
        /// </summary>
        private const int MAX_LIGHTS = 10;

        /// <summary>
        /// One branch of the tree; its spring swings the branch and everything hanging on it.
        /// </summary>
        [Serializable]
        public class Branch
        {
            public int Index;
            public string Name;
            /// <summary>
            /// Always three ornament spots after generateNewTree; navigation, Update and save/load
            /// all rely on that count.
            /// </summary>
            public GlassBall[] glassBalls;
            /// <summary>
            /// Three light spots, laid out the same way as glassBalls.
            /// </summary>
            public GlassBall[] lights;
            public float BallsWeight;
            /// <summary>
            /// Spring X pitches the branch through displacement and also drives the fur shader's
            /// Rotation; XChange sets how much snow falls off it in Update.
            /// </summary>
            public Spring spring;
            /// <summary>
            /// World matrix of the branch mesh, used by DrawTree.
            /// </summary>
            public Matrix Transform;
            public Matrix Rotation;
            public float Height;
            /// <summary>
            /// Nearest lights to this branch, measured from the world position of its first light
            /// spot; DrawTree feeds them to the fur shader.
            /// </summary>
            public int[,] NeighbourLights;
            /// <summary>
            /// Pitch rotation from the branch spring, prepended to every spot's PositionMatrix for
            /// picking and drawing.
            /// </summary>
            public Matrix displacement;
            public float Scale;

            public Branch() { }
        }

        /// <summary>
        /// A loadable ornament shape; decorations[i] holds the mesh whose DecorationType value is
        /// i, which DrawGlassBalls relies on when matching spot types to meshes.
        /// </summary>
        public struct Decoration
        {
            public ModelMesh mesh;
            /// <summary>
            /// Absolute bone transform of the mesh's parent bone, appended last to the ornament
            /// world matrix.
            /// </summary>
            public Matrix bone;
            public DecorationType type;
        };



        GraphicsDevice device;
        /// <summary>
        /// Used for wind timing, gust strength and shake forces, while rnd below is used for
        /// layout, colours, types and snow.
        /// </summary>
        Random random;

        //TREE VARS
        Model glassBall;
        Effect glassBallEffect;
        TextureCube cubeMap;
        Texture2D glassBallTexture;
        /// <summary>
        /// Absolute bone transforms of the glass ball model, filled in LoadContent.
        /// </summary>
        Matrix[] glassBones;
        /// <summary>
        /// Created by generateNewTree; every other method except LoadContent and the setters
        /// expects it filled.
        /// </summary>
        TheTree.Branch[] branches; //our new tree
        Texture2D furSampler, furTexture, modelTexture;
        Effect furEffect;
        Model lightModel;
        Texture2D lightModelTexture;
        Model topStar;
        Texture2D topStarTexture;

        Model treeModel;
        ModelMesh treeMain, treeBranch;
        /// <summary>
        /// Spot meshes indexed by spot position 0 to 2; LoadContent assigns them, and their
        /// bounding spheres give each spot's hotSpot and world position.
        /// </summary>
        ModelMesh[] treeSpot = new ModelMesh[3];
        ModelMesh[] treeLight = new ModelMesh[3];

        /// <summary>
        /// Set by setParameters and passed to the fur shader as MaxHairLength.
        /// </summary>
        float maxHairLength;
        /// <summary>
        /// Number of fur shells drawn per branch; the trunk draws about a third of them.
        /// </summary>
        int nrOfLayers;
        /// <summary>
        /// Stays zero; sent to the fur shader as its Displacement parameter.
        /// </summary>
        Vector3 displacement = Vector3.Zero;
        // light stuff
        public Vector4[] lightsColors = new Vector4[MAX_LIGHTS];
        public Vector3[] lightsPositions = new Vector3[MAX_LIGHTS];

        /// <summary>
        /// Effect used by DrawLights for the bulb mesh.
        /// </summary>
        Effect lightEffect;


        Random rnd = new Random();
        /// <summary>
        /// Seconds left before the next blink step; counts down in Update and is reset to
        /// BLINK_TIME.
        /// </summary>
        float blinkTime = 1.0f;
        /// <summary>
        /// Seconds left before the next flip-flop step; reset to FLIP_FLOP_TIME.
        /// </summary>
        float flipFlopTime = 2.0f;
        /// <summary>
        /// Blinking lights take this value at each blink step and it flips right after, so between
        /// steps the lit blinking lights show the opposite of it; addLight uses that to start a new
        /// blinking light in phase.
        /// </summary>
        public static bool blinkFlag = true;
        /// <summary>
        /// Handed out to flip-flop lights one after another and flipped after each, so neighbours
        /// in branch order alternate.
        /// </summary>
        private bool flipFlopFlag = true;
        const float BLINK_TIME = 1.0f;
        const float FLIP_FLOP_TIME = 2.0f;

        /// <summary>
        /// Five entries in DecorationType order from BALL to STAR, filled in LoadContent.
        /// </summary>
        Decoration[] decorations;

        SnowShakeParticleSystem snowShake;


        /// <summary>
        /// Supplies the random colours given to spots in generateNewTree.
        /// </summary>
        ColorMatch colorMatch;

        /// <summary>
        /// Milliseconds until the next gust; Update counts it down and draws a new wait when it
        /// reaches zero.
        /// </summary>
        float nextWind;
        /// <summary>
        /// Between 0 and 1 on the frame a gust starts, and 0 on every other frame.
        /// </summary>
        float windForceNormalized;
        /// <summary>
        /// Read-only view of the gust strength computed in Update.
        /// </summary>
        public float WindForce
        {
            get { return windForceNormalized; }
        }

        /// <summary>
        /// Set from outside and read by DrawHotSpots on each frame.
        /// </summary>
        public ForceShowHotSpots forceShowHotSpots; //driven by menu

        Game game;

        /// <summary>
        /// The game's GraphicsDevice must already exist, since it is captured here and used by
        /// every draw method.
        /// </summary>
        public TheTree(Game _game)
        {
            game = _game;
            device = game.GraphicsDevice;
            random = new Random();
            // First gust after 5000 to 20000 milliseconds.
            nextWind = 5000 + (float)random.NextDouble()*15000;
        }

        /// <summary>
        /// furSampler feeds the shader's FurTexture, furTexture its FurColorTexture and
        /// modelTexture its Texture parameter.
        /// </summary>
        public void setTextures(Texture2D _furSampler, Texture2D _furTexture, Texture2D _modelTexture)
        {
            furSampler = _furSampler;
            furTexture = _furTexture;
            modelTexture = _modelTexture;
        }

        /// <summary>
        /// LoadContent calls this with a length of 1.6 and 8 layers.
        /// </summary>
        public void setParameters(float hairLength, int layers)
        {
            maxHairLength = hairLength;
            nrOfLayers = layers;
        }

        public void setEffect(Effect _effect)
        {
            furEffect = _effect;
        }

        /// <summary>
        /// Returns the live array itself, so changes made through it change the tree that is drawn
        /// and saved.
        /// </summary>
        public Branch[] Branches
        {
            get { return branches; }
        }

        /// <summary>
        /// Fills the shader light arrays with random values only while the first colour's red is
        /// zero, so later calls leave existing values alone.
        /// </summary>
        public void InitLights()
        {
            if (lightsColors[0].X == 0)
            {
                for (int i = 0; i < MAX_LIGHTS; i++)
                {
                    float r = (float)rnd.NextDouble();
                    float g = (float)rnd.NextDouble();
                    float b = (float)rnd.NextDouble();
                    // W is a weighted sum of the channels; with r = g = b = 1 it is 0.219 + 0.699
                    // + 0.820 = 1.738.
                    lightsColors[i] = new Vector4(r, g, b, r * 0.219f + g * 0.699f + b * 0.820f);
                    // X and Z fall in [-25, 25) and Y in [-15, 30).
                    lightsPositions[i] = new Vector3((float)rnd.NextDouble() * 50.0f - 25.0f, (float)rnd.NextDouble() * 45.0f - 15.0f, (float)rnd.NextDouble() * 50.0f - 25.0f);
                }
            }

        }

        /// <summary>
        /// Linear search of the tree model's meshes for an exact name match; returns the first hit,
        /// or null when no mesh has that name.
        /// </summary>
        private ModelMesh getMeshByName(string meshName)
        {
            ModelMesh ret = null;
            for (int i = 0; i < treeModel.Meshes.Count; i++)
            {
                if (treeModel.Meshes[i].Name.Equals(meshName))
                {
                    ret = treeModel.Meshes[i];
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Inserts one light into a list kept sorted by ascending distance, where a distance of 0
        /// marks an empty slot. Example: dist 2, 5, 0, … and distance 3 stops at slot 1, shifts 5
        /// down to slot 2 and stores 3 there, giving 2, 3, 5. The scan stops one slot before the
        /// end, so the last slot is reached only by shifting; a full list drops its farthest entry
        /// when a nearer one arrives.
        /// </summary>
        private void insertLight(float distance, int branchIndex, int lightIndex, float[] dist, int[,] lights)
        {
                for (int j = 0; j < dist.Length - 1; j++)
                {
                    if (distance < dist[j])
                    {
                        for (int k = dist.Length - 2; k >= j; k--)
                        {
                            dist[k + 1] = dist[k];
                            lights[k + 1, 0] = lights[k, 0];
                            lights[k + 1, 1] = lights[k, 1];
                        }
                        dist[j] = distance;
                        lights[j, 0] = branchIndex;
                        lights[j, 1] = lightIndex;
                        break;
                    }
                    else if (dist[j] == 0)
                    {
                        dist[j] = distance;
                        lights[j, 0] = branchIndex;
                        lights[j, 1] = lightIndex;
                        break;
                    }
                }
        }

        /// <summary>
        /// Returns the ten nearest hanging lights on the whole tree, its own branch included, as
        /// (branch, light) pairs nearest first, with -1 pairs after the last one found.
        /// </summary>
        private int[,] calculateNeightbourLights(int branchIndex, int ballIndex)
        {
            Branch branch = branches[branchIndex];
            int[,] lights = new int[MAX_LIGHTS, 2]; //branch.index, light.index
            float[] dist = new float[MAX_LIGHTS];

            int i;
            for (i = 0; i < MAX_LIGHTS; i++)
            {
                lights[i, 0] = -1;
                lights[i, 1] = -1;
                dist[i] = 0;
            }

            Vector3 p;
            // A ballIndex of -1 asks for the branch's own list, measured from its first light
            // spot; otherwise the ornament's PositionMatrix translation is used.
            if(ballIndex != -1)
                p = branch.glassBalls[ballIndex].PositionMatrix.Translation;
            else
                p = branch.lights[0].WorldPosition;
            for (int j = 0; j < branches.Length; j++)
            {
                Branch brnch = branches[j];
                for (int k = 0; k < brnch.lights.Length; k++)
                {
                    // Only lights that are actually hung count, so empty light spots never feed
                    // the shaders.
                    if (brnch.lights[k].IsHanging)
                    {
                        float distance = Vector3.Distance(p, brnch.lights[k].WorldPosition);
                        insertLight(distance, j, k, dist, lights);
                    }
                }
            }

            return lights;
        }

        /// <summary>
        /// Recomputes the neighbour lists of every hung ornament and every branch; ornaments that
        /// are not hung keep whatever list they had. Called after generation, after each
        /// AddGlassBall or AddLight, and after Load.
        /// </summary>
        private void recalculateLights()
        {
            for (int i = 0; i < branches.Length; i++)
            {
                Branch branch = branches[i];
                for (int j = 0; j < branch.glassBalls.Length; j++)
                {
                    if (branch.glassBalls[j].IsHanging)
                    {
                        branch.glassBalls[j].NeighbourLights = calculateNeightbourLights(i, j);
                    }
                }
                branches[i].NeighbourLights = calculateNeightbourLights(i, -1);
            }
        }




        /// <summary>
        /// Finds the light spot reached from a light spot in direction dir: 0 left, 1 right, 2 up,
        /// 3 down. Left and right step through the three spots of a branch into the next branch of
        /// the same level and wrap around the level's four branches. Up and down take the nearest
        /// of the 12 light spots on the level above or below, by world distance.
        /// </summary>
        private TheTree.GlassBall findNextLightSpot(TheTree.GlassBall spot, int dir)
        {
            GlassBall ret = null;
            Branch parent = spot.Parent;
            // Integer division, so branch 9 gives level 2.
            int lvl = parent.Index / BRANCHES_PER_LEVEL; //number of level
            // No level below the bottom and none above the top, so these moves return null.
            if (lvl == 0 && dir == 3) return null;
            if (lvl == LEVELS - 1 && dir == 2) return null;
            int br_ind = spot.Parent.Index;

            switch (dir)
            {
                case 1: //right
                    // Right from the last spot of the level's last branch wraps to the first spot
                    // of its first branch; with four branches, branch 7 spot 2 goes to branch 4
                    // spot 0.
                    if ((spot.Parent.Index == ((lvl * BRANCHES_PER_LEVEL + BRANCHES_PER_LEVEL) - 1)) && spot.Index == 2)
                    {
                        ret = branches[lvl * BRANCHES_PER_LEVEL].lights[0];
                    }
                    else if (spot.Index == 2)
                    {
                        ret = branches[br_ind + 1].lights[0];
                    }
                    else
                    {
                        ret = branches[br_ind].lights[spot.Index + 1];
                    }
                    break;

                case 0: //left
                    // Left from the first spot of the level's first branch wraps to the last spot
                    // of its last branch; branch 4 spot 0 goes to branch 7 spot 2.
                    if ((spot.Parent.Index == lvl * BRANCHES_PER_LEVEL) && spot.Index == 0)
                    {
                        ret = branches[lvl * BRANCHES_PER_LEVEL + BRANCHES_PER_LEVEL - 1].lights[2];
                    }
                    else if (spot.Index == 0)
                    {
                        ret = branches[br_ind - 1].lights[2];
                    }
                    else
                    {
                        ret = branches[br_ind].lights[spot.Index - 1];
                    }
                    break;

                case 2: //up
                    // Starting cap of 1000 world units; a spot farther than that is never picked,
                    // and the result stays null when all are farther.
                    float minDistanceUp = 1000;
                    for (int i = (lvl + 1) * BRANCHES_PER_LEVEL; i < (lvl + 1) * BRANCHES_PER_LEVEL + BRANCHES_PER_LEVEL; i++)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            float d = Vector3.Distance(spot.WorldPosition, branches[i].lights[j].WorldPosition);
                            if (d < minDistanceUp)
                            {
                                minDistanceUp = d;
                                ret = branches[i].lights[j];
                            }
                        }
                    }
                    break;

                case 3: //down
                    float minDistanceDown = 1000;
                    for (int i = ((lvl - 1) * BRANCHES_PER_LEVEL); i < ((lvl - 1) * BRANCHES_PER_LEVEL) + BRANCHES_PER_LEVEL; i++)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            float d = Vector3.Distance(spot.WorldPosition, branches[i].lights[j].WorldPosition);
                            if (d < minDistanceDown)
                            {
                                minDistanceDown = d;
                                ret = branches[i].lights[j];
                            }
                        }
                    }
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Same walk as findNextLightSpot but over the ornament spots; the two must be changed
        /// together for ball and light navigation to behave alike.
        /// </summary>
        private TheTree.GlassBall findNextSpot(TheTree.GlassBall spot, int dir)
        {
            GlassBall ret = null;
            Branch parent = spot.Parent;
            int lvl = parent.Index / BRANCHES_PER_LEVEL; //number of level
            if (lvl == 0 && dir == 3) return null;
            if (lvl == LEVELS - 1 && dir == 2) return null;
            int br_ind = spot.Parent.Index;

            switch (dir)
            {
                case 1: //right
                    if ((spot.Parent.Index == ((lvl * BRANCHES_PER_LEVEL + BRANCHES_PER_LEVEL) - 1)) && spot.Index == 2)
                    {
                        ret = branches[lvl * BRANCHES_PER_LEVEL].glassBalls[0];
                    }
                    else if (spot.Index == 2)
                    {
                        ret = branches[br_ind + 1].glassBalls[0];
                    }
                    else
                    {
                        ret = branches[br_ind].glassBalls[spot.Index + 1];
                    }
                    break;

                case 0: //left
                    if ((spot.Parent.Index == lvl * BRANCHES_PER_LEVEL) && spot.Index == 0)
                    {
                        ret = branches[lvl * BRANCHES_PER_LEVEL + BRANCHES_PER_LEVEL - 1].glassBalls[2];
                    }
                    else if (spot.Index == 0)
                    {
                        ret = branches[br_ind - 1].glassBalls[2];
                    }
                    else
                    {
                        ret = branches[br_ind].glassBalls[spot.Index - 1];
                    }
                    break;

                case 2: //up
                    float minDistanceUp = 1000;
                    for (int i = (lvl + 1) * BRANCHES_PER_LEVEL; i < (lvl + 1) * BRANCHES_PER_LEVEL + BRANCHES_PER_LEVEL; i++)
                    {
                        for(int j = 0; j < 3; j++)
                        {
                            float d = Vector3.Distance(spot.WorldPosition, branches[i].glassBalls[j].WorldPosition);
                            if (d < minDistanceUp)
                            {
                                minDistanceUp = d;
                                ret = branches[i].glassBalls[j];
                            }
                        }
                    }
                    break;

                case 3: //down
                    float minDistanceDown = 1000;
                    for (int i = ((lvl - 1) * BRANCHES_PER_LEVEL); i < ((lvl - 1) * BRANCHES_PER_LEVEL) + BRANCHES_PER_LEVEL; i++)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            float d = Vector3.Distance(spot.WorldPosition, branches[i].glassBalls[j].WorldPosition);
                            if (d < minDistanceDown)
                            {
                                minDistanceDown = d;
                                ret = branches[i].glassBalls[j];
                            }
                        }
                    }
                    break;
            }
            return ret;
        }


        /// <summary>
        /// Fills the four neighbour links of every ornament spot and light spot; it reads
        /// WorldPosition, so it must run after the spots have been placed.
        /// </summary>
        private void recalculateHotSpots()
        {
            for (int i = 0; i < BRANCHES_PER_LEVEL * LEVELS; i++)
            {
                Branch branch = branches[i];
                for (int h = 0; h < 3; h++)
                {
                    branch.glassBalls[h].nextSpotLeft = findNextSpot(branch.glassBalls[h], 0);
                    branch.glassBalls[h].nextSpotRight = findNextSpot(branch.glassBalls[h], 1);
                    branch.glassBalls[h].nextSpotUp = findNextSpot(branch.glassBalls[h], 2);
                    branch.glassBalls[h].nextSpotDown = findNextSpot(branch.glassBalls[h], 3);
                }
            }
            for (int i = 0; i < BRANCHES_PER_LEVEL * LEVELS; i++)
            {
                Branch branch = branches[i];
                for (int h = 0; h < 3; h++)
                {
                    branch.lights[h].nextSpotLeft = findNextLightSpot(branch.lights[h], 0);
                    branch.lights[h].nextSpotRight = findNextLightSpot(branch.lights[h], 1);
                    branch.lights[h].nextSpotUp = findNextLightSpot(branch.lights[h], 2);
                    branch.lights[h].nextSpotDown = findNextLightSpot(branch.lights[h], 3);
                }
            }
        }



        /// <summary>
        /// Splits a bone transform into scale, rotation and translation, multiplies the scale by
        /// _scale, and rebuilds the rotation as the bone rotation, then a pitch of -slopeAngle
        /// degrees, then a yaw of angle degrees. The translation comes before that rotation, so the
        /// bone's offset is swung around the origin by the yaw and tilted by the slope before
        /// position lifts it.
        /// </summary>
        private Matrix createNewMatrix(Matrix m, float angle, float _scale, float slopeAngle, Matrix position)
        {
            Vector3 s, t;
            Quaternion r;
            m.Decompose(out s, out r, out t);

            s *= _scale;

            Quaternion rot = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(angle), 0, 0);
            Quaternion slopeRot = Quaternion.CreateFromYawPitchRoll(0, -MathHelper.ToRadians(slopeAngle), 0);
            Matrix rotation = Matrix.CreateFromQuaternion(Quaternion.Concatenate(r, Quaternion.Concatenate(slopeRot, rot)));
            Matrix result = Matrix.CreateScale(s) * (Matrix.CreateTranslation(t) * rotation * position);

            return result;
        }

        /// <summary>
        /// Keeps the first mesh of the model and the absolute transform of its parent bone; d is
        /// passed by ref because Decoration is a struct stored in an array.
        /// </summary>
        private void importDecoration(ref Decoration d, Model m, DecorationType t)
        {
            Matrix[] bn = new Matrix[m.Bones.Count];
            m.CopyAbsoluteBoneTransformsTo(bn);

            d.mesh = m.Meshes[0];
            d.bone = bn[d.mesh.ParentBone.Index];
            d.type = t;
        }

        /// <summary>
        /// Lays out all 44 branches and their spots with fresh random angles, heights, colours and
        /// types; generateDecoration decides whether every spot starts hung. The branches array is
        /// recreated on each call, so every Branch and spot object is new and references to an
        /// earlier tree no longer point into it.
        /// </summary>
        public void generateNewTree(bool generateDecoration)
        {
            Matrix[] boneTransforms = new Matrix[treeModel.Bones.Count];
            treeModel.CopyAbsoluteBoneTransformsTo(boneTransforms);
            branches = new Branch[BRANCHES_PER_LEVEL * LEVELS];
            // Passed as the slope angle in degrees: 9 on level 0, falling by 0.5 per level to 4 on
            // level 10.
            float maxscale = 9;
            float prevAngle = 0;
            float angle = 0;
            for (int levelIndex = 0; levelIndex < LEVELS; levelIndex++)
            {
                Matrix levelMatrix; 
                // Shrinks linearly with height: level 0 gives 1, level 10 gives 1 - (10/11) * 0.8,
                // about 0.273.
                float scale = 1 - ((float)levelIndex / LEVELS) * (1.0f - 0.2f);
                Matrix scaleMatrix = Matrix.CreateScale(scale, scale, scale);
                angle = prevAngle;
                // Redraws the level's start angle until it is at least 30 degrees from the
                // previous level's; on level 0 prevAngle is 0, so values below 30 are rejected,
                // and after 40 a draw of 55 is rejected while 75 is kept.
                while (Math.Abs(angle - prevAngle) < 30)
                {
                    angle = rnd.Next(90);
                }
                // Stores the level's start angle before the per-branch 90 degree steps are added
                // to it.
                prevAngle = angle;
                for (int branchIndex = 0; branchIndex < BRANCHES_PER_LEVEL; branchIndex++)
                {
                    
                    // Height of each branch: 5.5 plus a random jitter of up to scale * 3.7 plus
                    // (4.9 - 0.1 * level) * level. Level 0 lands in [5.5, 9.2); level 10 lands at
                    // 44.5 plus up to about 1.01.
                    levelMatrix = Matrix.CreateTranslation(new Vector3(0.0f, 5.5f + ((float)rnd.NextDouble() * scale * 3.7f + (4.9f - (0.1f * levelIndex)) * levelIndex), 0));
                    int index = levelIndex * BRANCHES_PER_LEVEL + branchIndex;
                    if (branches[index] == null) branches[index] = new Branch();
                    branches[index].Name = "Branch0" + index;
                    branches[index].Index = index;
                    if (branches[index].spring == null) branches[index].spring = new Spring();
                    // The first spring parameter grows by 0.05 per level, from 1.3 on level 0 to
                    // 1.8 on level 10.
                    branches[index].spring.setParameters(1.3f + levelIndex * 0.05f, 1.0f, 0.01f);
                    branches[index].spring.setMass(3.0f);
                    // Starts the branch pitch from the spring's current X, the same formula Update
                    // uses each frame.
                    branches[index].displacement = Matrix.CreateFromYawPitchRoll(0, -branches[index].spring.X, 0);
                    branches[index].BallsWeight = 0;
                    branches[index].Transform = createNewMatrix(boneTransforms[treeBranch.ParentBone.Index], angle, scale, maxscale, levelMatrix);
                    branches[index].Scale = scale;
                    branches[index].Rotation = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(angle), 0, 0);
                    if (branches[index].glassBalls == null) branches[index].glassBalls = new GlassBall[3];
                    if (branches[index].lights == null) branches[index].lights = new GlassBall[3];
                    //set glass balls

                    string namePrefix = "0" + (branchIndex + 1);

                    for (int glassIndex = 0; glassIndex < 3; glassIndex++)
                    {
                        
                        if (branches[index].glassBalls[glassIndex] == null) branches[index].glassBalls[glassIndex] = new GlassBall();
                        branches[index].glassBalls[glassIndex].Index = glassIndex;
                        branches[index].glassBalls[glassIndex].Name = namePrefix + glassIndex;
                        // Spot matrices use the same angle, scale, slope and height as their
                        // branch, so they sit on the branch mesh.
                        branches[index].glassBalls[glassIndex].PositionMatrix = createNewMatrix(boneTransforms[treeSpot[glassIndex].ParentBone.Index], angle, scale, maxscale, levelMatrix);
                        branches[index].glassBalls[glassIndex].IsHanging = generateDecoration;
                        branches[index].glassBalls[glassIndex].BallColor = colorMatch.getRandomColor();
                        branches[index].glassBalls[glassIndex].Scale = 1.6f;
                        branches[index].glassBalls[glassIndex].spring = new Spring();
                        branches[index].glassBalls[glassIndex].spring.setParameters(0.1f, 1.0f, 0.01f);
                        branches[index].glassBalls[glassIndex].spring.setMass(1.0f);
                        // Copies the spot mesh's bounding sphere in mesh space; picking later
                        // transforms it per spot.
                        branches[index].glassBalls[glassIndex].hotSpot = new BoundingSphere(treeSpot[glassIndex].BoundingSphere.Center, treeSpot[glassIndex].BoundingSphere.Radius);
                        branches[index].glassBalls[glassIndex].ParentIndex = index;
                        branches[index].glassBalls[glassIndex].Parent = branches[index];
                        branches[index].glassBalls[glassIndex].Selected = false;
                        // Moves the spot mesh's centre by PositionMatrix to get the rest position
                        // used for distances and navigation.
                        branches[index].glassBalls[glassIndex].WorldPosition = (Matrix.CreateTranslation(treeSpot[glassIndex].BoundingSphere.Center) * branches[index].glassBalls[glassIndex].PositionMatrix).Translation;
                        // Next(5) gives 0 to 4, BALL through STAR, exactly the five shapes stored
                        // in decorations.
                        branches[index].glassBalls[glassIndex].type = (DecorationType)rnd.Next(5);
                        branches[index].glassBalls[glassIndex].isLight = false;
                        branches[index].glassBalls[glassIndex].displacement = Matrix.CreateFromYawPitchRoll(0, 0, 0);
                        // The transformed centre, normalized below, points from the origin toward
                        // the spot.
                        branches[index].glassBalls[glassIndex].Direction = Vector3.Transform(treeSpot[glassIndex].BoundingSphere.Center, branches[index].glassBalls[glassIndex].PositionMatrix);
                        //normalize the direction of the switchball
                        branches[index].glassBalls[glassIndex].Direction.Normalize();
                    }

                    for (int lightIndex = 0; lightIndex < 3; lightIndex++)
                    {
                        
                        if (branches[index].lights[lightIndex] == null) branches[index].lights[lightIndex] = new GlassBall();
                        branches[index].lights[lightIndex].Index = lightIndex;
                        branches[index].lights[lightIndex].Name = namePrefix + lightIndex + "L";
                        
                        branches[index].lights[lightIndex].PositionMatrix = createNewMatrix(boneTransforms[treeLight[lightIndex].ParentBone.Index], angle, scale, maxscale, levelMatrix);
                        branches[index].lights[lightIndex].IsHanging = generateDecoration;
                        branches[index].lights[lightIndex].BallColor = colorMatch.getRandomColor();
                        // Alpha of every light colour is replaced by Config.LightPower.
                        branches[index].lights[lightIndex].BallColor.A = Config.LightPower;
                        branches[index].lights[lightIndex].Scale = 1.0f;
                        branches[index].lights[lightIndex].spring = new Spring();
                        branches[index].lights[lightIndex].spring.setParameters(0.1f, 1.0f, 0.01f);
                        branches[index].lights[lightIndex].spring.setMass(1.0f);
                        branches[index].lights[lightIndex].hotSpot = new BoundingSphere(treeLight[lightIndex].BoundingSphere.Center, treeLight[lightIndex].BoundingSphere.Radius);
                        branches[index].lights[lightIndex].ParentIndex = index;
                        branches[index].lights[lightIndex].Parent = branches[index];
                        branches[index].lights[lightIndex].Selected = false;
                        branches[index].lights[lightIndex].WorldPosition = (Matrix.CreateTranslation(treeLight[lightIndex].BoundingSphere.Center) * branches[index].lights[lightIndex].PositionMatrix).Translation;
                        branches[index].lights[lightIndex].displacement = Matrix.CreateFromYawPitchRoll(0, -branches[index].lights[lightIndex].spring.X, 0);
                        // LIGHT plus 0 to 2 picks LIGHT, LIGHT_BLINK or LIGHT_FLIP_FLOP.
                        branches[index].lights[lightIndex].type = (DecorationType)((int)DecorationType.LIGHT + rnd.Next(3));
                        branches[index].lights[lightIndex].IsOn = true;
                        branches[index].lights[lightIndex].isLight = true;
                        branches[index].lights[lightIndex].Direction = Vector3.Transform(treeLight[lightIndex].BoundingSphere.Center, branches[index].lights[lightIndex].PositionMatrix);
                        //normalize the direction of the switchball
                        branches[index].lights[lightIndex].Direction.Normalize();
                        
                    }
                    // Spreads the four branches of a level 90 degrees apart around the trunk.
                    angle += 90;
                }
                maxscale = maxscale - 0.5f;
            }
            // Neighbour lights come first, then the navigation links; both read the positions set
            // above.
            recalculateLights();
            recalculateHotSpots();
        }




        /// <summary>
        /// Order matters here: treeModel must be loaded before getMeshByName runs, and the spot
        /// meshes and colorMatch must exist before generateNewTree.
        /// </summary>
        public void LoadContent(ContentManager Content)
        {
            treeModel = Content.Load<Model>("Models\\TreeX");
            setEffect(Content.Load<Effect>("Shaders\\FurEffect"));
            setParameters(1.6f, 8);

            setTextures(Content.Load<Texture2D>("Models\\fur"),
                      Content.Load<Texture2D>("Models\\fur_tree"),
                      Content.Load<Texture2D>("Models\\bark"));

            glassBall = Content.Load<Model>("Models\\GlassBall2");
            glassBallEffect = Content.Load<Effect>("Shaders\\HDGlassBallRender");
            glassBallTexture = Content.Load<Texture2D>("Models\\bombka");
            cubeMap = Content.Load<TextureCube>("Textures\\Park512b");

            lightModel = Content.Load<Model>("Models/LightX");
            lightModelTexture = Content.Load<Texture2D>("Models/light");
            lightEffect = Content.Load<Effect>("Shaders/HDLightRender");

            //decorations
            glassBones = new Matrix[glassBall.Bones.Count];
            glassBall.CopyAbsoluteBoneTransformsTo(glassBones);
            // ball
            
            decorations = new Decoration[5];
            importDecoration(ref decorations[0], glassBall, DecorationType.BALL);
            //diamond
            importDecoration(ref decorations[1], Content.Load<Model>("Models/Diamond"), DecorationType.DIAMOND);
            //diamond tear
            importDecoration(ref decorations[2], Content.Load<Model>("Models/DiamondTear"), DecorationType.DIAMOND_TEAR);
            //ball hole
            importDecoration(ref decorations[3], Content.Load<Model>("Models/GlassBallHole"), DecorationType.BALL_HOLE);
            //star
            importDecoration(ref decorations[4], Content.Load<Model>("Models/Star"), DecorationType.STAR);

            // The star drawn by DrawTopStar once every ornament spot is hung.
            topStar = Content.Load<Model>("Models/TopStar");
            topStarTexture = Content.Load<Texture2D>("Models/TopStarTexture");


            snowShake = new SnowShakeParticleSystem(game, Content);
            snowShake.Initialize();

            //tree
            treeMain = getMeshByName("Main");
            treeBranch = getMeshByName("Branch01");

            // Fixes which spot mesh serves spot index 0, 1 and 2; the left/right navigation and
            // the save format follow this index order.
            treeSpot[0] = getMeshByName("HotSpot03");
            treeSpot[1] = getMeshByName("HotSpot01");
            treeSpot[2] = getMeshByName("HotSpot02");

            treeLight[0] = getMeshByName("LightSpot02");
            treeLight[1] = getMeshByName("LightSpot01");
            treeLight[2] = getMeshByName("LightSpot03");

            // Created just before generateNewTree, which asks it for spot colours.
            colorMatch = new ColorMatch();
            generateNewTree(true);
        }

        /// <summary>
        /// Pushes the branch spring with five times the force and gives each hung ornament a random
        /// push in [-force, force). Storing b back at its own index puts the same reference into
        /// the same slot.
        /// </summary>
        public void ShakeBranch(Branch b, float force)
        {
            b.spring.addForce(force * 5);
            for (int i = 0; i < b.glassBalls.Length; i++)
            {
                if (b.glassBalls[i].IsHanging)
                {
                    b.glassBalls[i].spring.addForce((float)random.NextDouble() * (force * 2) - force);
                }
            }
            branches[b.Index] = b;
        }

        /// <summary>
        /// Hangs an ornament on a spot, replacing any earlier one: the old Weight is taken off the
        /// parent spring before the new mass is added, and the spot gets a random kick in [-mass,
        /// mass).
        /// </summary>
        private void addGlassBall(GlassBall spot, float mass, Color c, float scale, DecorationType type)
        {
            float f = (float)(rnd.NextDouble() * (mass * 2)) - mass;
            spot.IsHanging = true;
            spot.Parent.spring.addAdditionalMass(-spot.Weight);
            spot.Weight = mass;
            spot.BallColor = c;
            spot.Scale = scale;
            spot.type = type;
            spot.spring.addForce(f);
            spot.Parent.spring.addAdditionalMass(mass);
            spot.isLight = false;
        }

        /// <summary>
        /// After hanging the ornament the whole branch is shaken with twice its mass, and the
        /// neighbour lights are recomputed so a spot that was empty gets its list.
        /// </summary>
        public void AddGlassBall(GlassBall spot, float mass, Color c, float scale, DecorationType type)
        {
            addGlassBall(spot, mass, c, scale, type);
            ShakeBranch(spot.Parent, mass * 2);
            recalculateLights();
        }

        /// <summary>
        /// Same mass handling as addGlassBall, but marks the spot as a light and sets its first
        /// on/off state from its type.
        /// </summary>
        private void addLight(GlassBall spot, float mass, Color c, float scale, DecorationType type)
        {
            float f = (float)(rnd.NextDouble() * (mass * 2)) - mass;
            spot.IsHanging = true;
            spot.Parent.spring.addAdditionalMass(-spot.Weight);
            spot.Weight = mass;
            spot.BallColor = c;
            spot.Scale = scale;
            spot.type = type;
            spot.spring.addForce(f);
            spot.Parent.spring.addAdditionalMass(mass);
            spot.isLight = true;

            if (type == DecorationType.LIGHT)
            {
                // Steady lights start on.
                spot.IsOn = true;
            }

            if (type == DecorationType.LIGHT_BLINK)
            {
                // Blinking lights already lit show the opposite of blinkFlag between blink steps,
                // so starting at !blinkFlag puts the new light in phase with them; flip-flop
                // lights keep whatever IsOn they had.
                spot.IsOn = !blinkFlag;
            }
        }

        /// <summary>
        /// Recomputing the neighbour lists afterwards makes ornaments and branches near the new
        /// light pick it up.
        /// </summary>
        public void AddLight(GlassBall spot, float mass, Color c, float scale, DecorationType type)
        {
            addLight(spot, mass, c, scale, type);
            ShakeBranch(spot.Parent, mass * 2);
            recalculateLights();
        }

        /// <summary>
        /// Draw the whole Tree with its decorations and lights.
        /// </summary>
        public void Draw(GameTime gameTime, Matrix view, Matrix projection, Vector3 camPosition)
        {
            DrawTree(gameTime, device, view, projection);
            DrawGlassBalls(view, projection, camPosition);
            DrawLights(view, projection);
            DrawHotSpots(view, projection);
            if (allDecorations) DrawTopStar(view, projection, camPosition);
        }

        /// <summary>
        /// Drawn separately from Draw, with depth testing and writing on and blending off.
        /// </summary>
        public void DrawParticles(GameTime gameTime, Matrix view, Matrix projection)
        {
            device.RenderState.DepthBufferEnable = true;
            device.RenderState.DepthBufferWriteEnable = true;
            device.RenderState.AlphaBlendEnable = false;

            snowShake.SetCamera(view, projection);
            snowShake.setOffset(Vector2.Zero);
            snowShake.Draw(gameTime);
        }

        /// <summary>
        /// Draws the trunk with a few fur shells and no small lights, then each branch with all
        /// shells, lit by up to ten nearby lights.
        /// </summary>
        public void DrawTree(GameTime gameTime, GraphicsDevice device, Matrix view, Matrix projection)
        {
            device.RenderState.CullMode = CullMode.CullClockwiseFace;
            device.RenderState.DepthBufferEnable = true;
            device.RenderState.DepthBufferWriteEnable = true;
            furEffect.Parameters["View"].SetValue(view);
            furEffect.Parameters["Projection"].SetValue(projection);
            furEffect.Parameters["MaxHairLength"].SetValue(maxHairLength);
            furEffect.Parameters["Displacement"].SetValue(displacement);
            furEffect.Parameters["FurTexture"].SetValue(furSampler);
            furEffect.Parameters["FurColorTexture"].SetValue(furTexture);
            furEffect.Parameters["Texture"].SetValue(modelTexture);

            // The trunk is drawn with a light count of zero.
            furEffect.Parameters["SmallLightCount"].SetValue(0);
            furEffect.Parameters["SmallLightColor"].SetValue(lightsColors);
            furEffect.Parameters["SmallLightPosition"].SetValue(lightsPositions);

            //draw fur only with main tree
            furEffect.Begin();
            ModelMeshPart part = treeMain.MeshParts[0];
            device.VertexDeclaration = part.VertexDeclaration;
            device.Vertices[0].SetSource(treeMain.VertexBuffer,
            part.StreamOffset, part.VertexStride);
            device.Indices = treeMain.IndexBuffer;
            furEffect.Parameters["World"].SetValue(Matrix.Identity);
            furEffect.Parameters["Rotation"].SetValue(Vector3.Zero);
            // With 8 layers, i runs while i < 2.67, so the trunk gets three shells at CurrentLayer
            // 0, 0.125 and 0.25.
            for (int i = 0; i < nrOfLayers / 3f; i++)
            {
                furEffect.Parameters["CurrentLayer"].SetValue((float)i / nrOfLayers);
                furEffect.CommitChanges();
                furEffect.CurrentTechnique.Passes[0].Begin();
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                furEffect.CurrentTechnique.Passes[0].End();
            }
     
            //draw branches
            device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            part = treeBranch.MeshParts[0];
            device.VertexDeclaration = part.VertexDeclaration;
            device.Vertices[0].SetSource(treeBranch.VertexBuffer,
            part.StreamOffset, part.VertexStride);
            device.Indices = treeBranch.IndexBuffer;

            for (int i = 0; i < branches.Length; i++)
            {
                Branch b = branches[i];
                // The count ends at the index of the first -1 row; with rows 0 to 3 filled and row
                // 4 at -1 it is 4. Slots past it keep values from earlier draws.
                int nrOfLights = 0;
                    if (b.NeighbourLights != null)
                    {
                        for (int j = 0; j < MAX_LIGHTS; j++)
                        {
                            if (b.NeighbourLights[j, 0] >= 0)
                            {
                                TheTree.GlassBall spot = branches[b.NeighbourLights[j, 0]].lights[b.NeighbourLights[j, 1]];
                                lightsColors[j] = spot.BallColor.ToVector4();
                                // A light that is off is still sent with its colour, but with W at
                                // zero.
                                if (!spot.IsOn) lightsColors[j].W = 0;
                                lightsPositions[j] = spot.WorldPosition;
                                nrOfLights = j;
                            }
                            else
                            {
                                nrOfLights = j;
                                break;
                            }
                        }
                    }
              
                furEffect.Parameters["SmallLightCount"].SetValue(nrOfLights);
                furEffect.Parameters["SmallLightColor"].SetValue(lightsColors);
                furEffect.Parameters["SmallLightPosition"].SetValue(lightsPositions);
                furEffect.Parameters["World"].SetValue(b.Transform);
                // The branch's spring swing also bends the fur through the shader's Rotation
                // parameter.
                furEffect.Parameters["Rotation"].SetValue(new Vector3(0, -b.spring.X, 0));
                furEffect.CurrentTechnique.Passes[0].Begin();

                // With 8 layers, CurrentLayer runs 0, 0.125, … 0.875, with CommitChanges before
                // each shell.
                for (int p = 0; p < nrOfLayers; p++)
                {
                    furEffect.Parameters["CurrentLayer"].SetValue((float)p / nrOfLayers);
                    furEffect.CommitChanges();
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                }
                furEffect.CurrentTechnique.Passes[0].End();
            }
            furEffect.End();
            
        }

        /// <summary>
        /// Casts a ray from the cursor and returns the first ornament spot it hits in branch order,
        /// hung or not, or null when none is hit. The test uses the branch displacement but not the
        /// ornament's own swing.
        /// </summary>
        public GlassBall PickHotSpot(Vector2 cursorPosition, Matrix view, Matrix projection)
        {
            Ray r = ObjectPicking.CalculateCursorRay(cursorPosition, projection, view);
            GlassBall ret = null;

            for (int i = 0; i < branches.Length; i++)
            {
                Branch b = branches[i];
                for (int j = 0; j < b.glassBalls.Length; j++)
                {
                    if (ObjectPicking.RayIntersectsSphere(r, b.glassBalls[j].hotSpot, b.displacement * b.glassBalls[j].PositionMatrix))
                    {
                        return b.glassBalls[j];
                    }
                }
                branches[i] = b;
            }
            return ret;
        }

        /// <summary>
        /// Same ray test as PickHotSpot over the light spots.
        /// </summary>
        public GlassBall PickLightSpot(Vector2 cursorPosition, Matrix view, Matrix projection)
        {
            Ray r = ObjectPicking.CalculateCursorRay(cursorPosition, projection, view);
            GlassBall ret = null;

            for (int i = 0; i < branches.Length; i++)
            {
                Branch b = branches[i];
                for (int j = 0; j < b.lights.Length; j++)
                {
                    if (ObjectPicking.RayIntersectsSphere(r, b.lights[j].hotSpot, b.displacement * b.lights[j].PositionMatrix))
                    {
                        return b.lights[j];
                    }
                }
                branches[i] = b;
            }
            return ret;
        }


        /// <summary>
        /// Outlines selected or forced spots in green for ornaments and yellow for lights, and on
        /// the same pass works out whether every ornament spot is hung; light spots do not count
        /// toward that.
        /// </summary>
        private void DrawHotSpots(Matrix view, Matrix projection)
        {
            device.RenderState.AlphaBlendEnable = false;
            device.RenderState.DepthBufferEnable = true;
            device.RenderState.DepthBufferWriteEnable = true;

            // Keeps the previous frame's value so the change to complete can be detected below.
            bool beforeStarEvent = allDecorations;
            allDecorations = true;
            for (int i = 0; i < branches.Length; i++)
            {
                Branch b = branches[i];
                for (int j = 0; j < b.glassBalls.Length; j++)
                {
                    if(!b.glassBalls[j].IsHanging)
                        allDecorations = false;

                    if (b.glassBalls[j].Selected || forceShowHotSpots == ForceShowHotSpots.BALLS || forceShowHotSpots == ForceShowHotSpots.ALL)
                    {
                        // The spot mesh is drawn inside the loop over its effects, once per
                        // effect.
                        foreach (BasicEffect effect in treeSpot[j].Effects)
                        {
                            effect.EnableDefaultLighting();
                            effect.TextureEnabled = false;
                            effect.World = b.displacement*b.glassBalls[j].PositionMatrix;
                            effect.View = view;
                            effect.Projection = projection;
                            effect.DiffuseColor = Color.Green.ToVector3();
                            treeSpot[j].Draw();
                        }
                    }
                }

                for (int j = 0; j < b.lights.Length; j++)
                {
                    if (b.lights[j].Selected || forceShowHotSpots == ForceShowHotSpots.LIGHTS || forceShowHotSpots == ForceShowHotSpots.ALL)
                    {
                        foreach (BasicEffect effect in treeLight[j].Effects)
                        {
                            effect.EnableDefaultLighting();
                            effect.TextureEnabled = false;
                            effect.World = b.displacement * b.lights[j].PositionMatrix;
                            effect.View = view;
                            effect.Projection = projection;
                            effect.DiffuseColor = Color.Yellow.ToVector3();
                            treeLight[j].Draw();
                        }
                    }
                }
            }
            // True only on the frame where every ornament spot becomes hung: previous false and
            // now true gives true, and the next frame sees true and true and gives false.
            topStarVisibleEvent = allDecorations && !beforeStarEvent;
        }

        /// <summary>
        /// Draws a bulb for every light spot that is hung and on, tinted with its colour. Depth
        /// writes stay off so the bulbs do not hide what is drawn after them, and faces are not
        /// culled; DrawHotSpots turns blending off and depth writes back on afterwards.
        /// </summary>
        private void DrawLights(Matrix view, Matrix projection)
        {
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.AlphaSourceBlend = Blend.Zero;
            device.RenderState.AlphaDestinationBlend = Blend.Zero;
            device.RenderState.AlphaBlendOperation = BlendFunction.Add;

            device.RenderState.CullMode = CullMode.None;
            device.RenderState.DepthBufferWriteEnable = false;

            Matrix[] bn = new Matrix[lightModel.Bones.Count];
            lightModel.CopyAbsoluteBoneTransformsTo(bn);
            lightEffect.Parameters["View"].SetValue(view);
            lightEffect.Parameters["Projection"].SetValue(projection);
            ModelMesh mm = lightModel.Meshes[0];
            ModelMeshPart part = mm.MeshParts[0];
            device.VertexDeclaration = part.VertexDeclaration;
            device.Vertices[0].SetSource(mm.VertexBuffer, part.StreamOffset, part.VertexStride);
            device.Indices = mm.IndexBuffer;
            lightEffect.Begin();
            for (int i = 0; i < branches.Length; i++)
            {
                Branch b = branches[i];
                for (int j = 0; j < b.lights.Length; j++)
                {
                    if (b.lights[j].IsHanging)
                    {
                        if (b.lights[j].IsOn)
                        {
                            lightEffect.Parameters["Scale"].SetValue(new Vector3(0.5f, 0.5f, 0.5f));
                            lightEffect.Parameters["Texture"].SetValue(lightModelTexture);
                            // The bulb is moved to the spot centre, swung with the branch, placed
                            // by PositionMatrix and finished with the bulb mesh's bone.
                            lightEffect.Parameters["World"].SetValue(Matrix.CreateTranslation(b.lights[j].hotSpot.Center) * branches[i].displacement * b.lights[j].PositionMatrix * bn[mm.ParentBone.Index]);

                            lightEffect.Parameters["tint"].SetValue(b.lights[j].BallColor.ToVector4());
                            lightEffect.CurrentTechnique.Passes[0].Begin();
                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);

                            lightEffect.CurrentTechnique.Passes[0].End();
                        }
                    }
                }
            }
            lightEffect.End();
        }

        /// <summary>
        /// Draws the top star through ModelMesh.Draw with the glass ball effect put on its mesh
        /// part; the technique left current by DrawGlassBalls is the one in use, and the draw is
        /// repeated once per pass of that technique.
        /// </summary>
        private void DrawTopStar(Matrix view, Matrix projection, Vector3 camPosition)
        {
            glassBallEffect.Parameters["View"].SetValue(view);
            glassBallEffect.Parameters["Projection"].SetValue(projection);
            glassBallEffect.Parameters["cubeMap"].SetValue(cubeMap);
            glassBallEffect.Parameters["EyePosition"].SetValue(Vector3.Zero);
            glassBallEffect.Parameters["SmallLightCount"].SetValue(0);

            ModelMesh starMesh = topStar.Meshes[0];

            for (int i = 0; i < glassBallEffect.CurrentTechnique.Passes.Count; i++)
            {
                glassBallEffect.Parameters["tint"].SetValue(Color.White.ToVector4());
                glassBallEffect.Parameters["Scale"].SetValue(Vector3.One);
                glassBallEffect.Parameters["EyePosition"].SetValue(camPosition);
                glassBallEffect.Parameters["World"].SetValue(topStar.Bones[starMesh.ParentBone.Index].Transform);
                glassBallEffect.Parameters["Texture"].SetValue(topStarTexture);
                starMesh.MeshParts[0].Effect = glassBallEffect;
                starMesh.Draw();
            }
        }

        /// <summary>
        /// Draw decoration, like globe, diamond, star, ... 
        /// </summary>
        private void DrawGlassBalls(Matrix view, Matrix projection, Vector3 camPosition)
        {
            glassBallEffect.CurrentTechnique = glassBallEffect.Techniques["Main"];
            glassBallEffect.Parameters["View"].SetValue(view);
            glassBallEffect.Parameters["Projection"].SetValue(projection);
            glassBallEffect.Parameters["cubeMap"].SetValue(cubeMap);
            glassBallEffect.Parameters["Texture"].SetValue(glassBallTexture);
            glassBallEffect.Parameters["EyePosition"].SetValue(camPosition);

            glassBallEffect.Begin();
            for (int i = 0; i < decorations.Length; i++)
            {
                ModelMesh mesh = decorations[i].mesh;
                ModelMeshPart part = mesh.MeshParts[0];
                device.VertexDeclaration = part.VertexDeclaration;
                device.Vertices[0].SetSource(mesh.VertexBuffer,
                part.StreamOffset, part.VertexStride);
                device.Indices = mesh.IndexBuffer;

                for (int j = 0; j < branches.Length; j++)
                {
                    for (int k = 0; k < branches[j].glassBalls.Length; k++)
                    {
                        // Types 5 to 7 are light types and have no mesh here, so an ornament spot
                        // given one of them is not drawn.
                        if ((int)branches[j].glassBalls[k].type == i && branches[j].glassBalls[k].IsHanging)
                        {
                            int nrOfLights = 0;
                            if (branches[j].glassBalls[k].NeighbourLights != null)
                            {
                                for (int l = 0; l < MAX_LIGHTS; l++)
                                {
                                    if (branches[j].glassBalls[k].NeighbourLights[l, 0] >= 0)
                                    {
                                        TheTree.GlassBall spot = branches[branches[j].glassBalls[k].NeighbourLights[l, 0]].lights[branches[j].glassBalls[k].NeighbourLights[l, 1]];
                                        lightsColors[l] = spot.BallColor.ToVector4();
                                        if (!spot.IsOn) lightsColors[l].W = 0;
                                        lightsPositions[l] = spot.WorldPosition;
                                        nrOfLights = l;
                                    }
                                    else
                                    {
                                        nrOfLights = l;
                                        break;
                                    }
                                }
                            }
                            // The same count-and-fill of the light arrays as in DrawTree, here
                            // from the ornament's own neighbour list.
                            glassBallEffect.Parameters["SmallLightCount"].SetValue(nrOfLights);
                            glassBallEffect.Parameters["SmallLightColor"].SetValue(lightsColors);
                            glassBallEffect.Parameters["SmallLightPosition"].SetValue(lightsPositions);
                            TheTree.GlassBall ball = branches[j].glassBalls[k];
                            glassBallEffect.Parameters["tint"].SetValue(ball.BallColor.ToVector4());
                            glassBallEffect.Parameters["Scale"].SetValue(new Vector3(ball.Scale, ball.Scale, ball.Scale));
                            // Mesh-space centre, then branch swing, then ornament swing, then the
                            // spot placement and the decoration's bone.
                            glassBallEffect.Parameters["World"].SetValue(Matrix.CreateTranslation(ball.hotSpot.Center) * 
                                branches[j].displacement * ball.displacement * ball.PositionMatrix * decorations[i].bone);
                            glassBallEffect.CommitChanges();
                            glassBallEffect.CurrentTechnique.Passes[0].Begin();
                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                            glassBallEffect.CurrentTechnique.Passes[0].End();
                        }
                    }
                }
            }
            glassBallEffect.End();
        }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public void Update(GameTime gameTime)
        {
            int r = random.Next(branches.Length);

            if (nextWind <= 0)
            {
                // Each branch gets its own random push in [-0.02, 0.02); the reported strength
                // uses only the first one, so w = -0.01 gives 0.5.
                float w = (float)random.NextDouble() * 0.04f - 0.02f;
                windForceNormalized = Math.Abs(w / 0.02f);
                for (int n = 0; n < branches.Length; n++)
                {
                    ShakeBranch(branches[n], w);
                    w = (float)random.NextDouble() * 0.04f - 0.02f;
                }
                // Next gust after 10 to 30 seconds.
                nextWind = 10000 + (float)random.NextDouble() * 20000;
            }
            else
            {
                // Uses the whole-millisecond part of the frame time, and the reported strength
                // drops back to 0.
                nextWind -= gameTime.ElapsedGameTime.Milliseconds;
                windForceNormalized = 0;
            }

            blinkTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            flipFlopTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;

            int i = 0;
            int flipFlopCount = 0;
            Vector3 p = Vector3.Zero;
            Vector3 center;

            for (i = 0; i < branches.Length; i++)
            {
                branches[i].spring.Update(gameTime);

                for (int j = 0; j < 3; j++)
                {
                    if (branches[i].glassBalls[j].IsHanging)
                    {
                        branches[i].glassBalls[j].spring.Update(gameTime);
                        // Hung ornaments swing by yaw and roll from their own spring.
                        branches[i].glassBalls[j].displacement = Matrix.CreateFromYawPitchRoll(branches[i].glassBalls[j].spring.X,
                            0, branches[i].glassBalls[j].spring.X);
                    }
                }

                branches[i].displacement = Matrix.CreateFromYawPitchRoll(0, -branches[i].spring.X, 0);
                // Snow starts at the middle ornament spot's centre moved with the branch swing.
                center = Vector3.Transform(branches[i].glassBalls[1].hotSpot.Center, branches[i].displacement * branches[i].glassBalls[1].PositionMatrix);
                
                // More branch motion gives more flakes: an XChange of 0.03 gives 6, and zero or
                // negative gives none. Each flake is scattered up to 1 unit in X and Z and falls
                // at 3 units per second downward.
                float cnt = 200 * branches[i].spring.XChange;
                for (int o = 0; o < (int)cnt; o++)
                {
                    p = center;
                    p.X += (float)rnd.NextDouble() * 2 - 1;
                    p.Z += (float)rnd.NextDouble() * 2 - 1;
                    snowShake.AddParticle(p, new Vector3(0, -3, 0));
                }

                // Both timers count down together; a light changes only when its own timer has run
                // out.
                if (blinkTime < 0 || flipFlopTime < 0)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        GlassBall spot = branches[i].lights[j];
                        if (spot.IsHanging)
                        {
                            if (spot.type == DecorationType.LIGHT_BLINK)
                            {
                                if (blinkTime < 0)
                                    spot.IsOn = blinkFlag;
                            }
                            if (spot.type == DecorationType.LIGHT_FLIP_FLOP)
                            {
                                if (flipFlopTime < 0)
                                {
                                    spot.IsOn = flipFlopFlag;
                                    // Flipping after each light makes neighbouring flip-flop
                                    // lights in branch order alternate on and off.
                                    flipFlopFlag = !flipFlopFlag;
                                    flipFlopCount++;
                                }
                            }
                        }
                    }

                }
            }
            // Blinking lights were set to blinkFlag above, so flipping it here gives the next step
            // the opposite state, about once per second.
            if (blinkTime < 0)
            {
                blinkFlag = !blinkFlag;
                blinkTime = BLINK_TIME;
            }
            if (flipFlopTime < 0)
            {
                // With an odd count the flag already ends opposite to where it started; with an
                // even count it is flipped once more. Three lights set on, off, on leave it off,
                // so the next cycle gives off, on, off; two lights set on, off leave it on, and
                // the extra flip makes the next cycle off, on. Either way every flip-flop light
                // changes at each cycle.
                if (flipFlopCount % 2 == 0)
                    flipFlopFlag = !flipFlopFlag;
                flipFlopTime = FLIP_FLOP_TIME;
            }
            snowShake.Update(gameTime);
            snowShake.setOffset(Vector2.Zero); 
        }

        /// <summary>
        /// Set by DrawHotSpots each frame; true for one frame when the last ornament spot is
        /// filled.
        /// </summary>
        public bool topStarVisibleEvent = false; //star event
        /// <summary>
        /// Set by DrawHotSpots and read by Draw to decide whether the top star appears.
        /// </summary>
        private bool allDecorations; // true if all decorations are set
        /// <summary>
        /// Four bytes in R, G, B, A order.
        /// </summary>
        private void writeColor(Color c, BinaryWriter w)
        {
            w.Write(c.R);
            w.Write(c.G);
            w.Write(c.B);
            w.Write(c.A);          
        }
        /// <summary>
        /// Three doubles, 24 bytes.
        /// </summary>
        private void writeVector3(Vector3 v, BinaryWriter w)
        {            
            w.Write((double)v.X);
            w.Write((double)v.Y);
            w.Write((double)v.Z);
        }
        /// <summary>
        /// Sixteen doubles in row order, 128 bytes.
        /// </summary>
        private void writeMatrix(Matrix m, BinaryWriter w)
        {
            w.Write((double)m.M11);
            w.Write((double)m.M12);
            w.Write((double)m.M13);
            w.Write((double)m.M14);
            w.Write((double)m.M21);
            w.Write((double)m.M22);
            w.Write((double)m.M23);
            w.Write((double)m.M24);
            w.Write((double)m.M31);
            w.Write((double)m.M32);
            w.Write((double)m.M33);
            w.Write((double)m.M34);
            w.Write((double)m.M41);
            w.Write((double)m.M42);
            w.Write((double)m.M43);
            w.Write((double)m.M44);            
        }
        /// <summary>
        /// Field order must match readSpot exactly; each spot takes 481 bytes. Name, Weight, spring
        /// state, selection, neighbour lists and navigation links are not stored.
        /// </summary>
        private void writeSpot(GlassBall s, BinaryWriter w)
        {
            writeColor(s.BallColor, w);
			writeVector3(s.Direction, w);
			writeMatrix(s.displacement, w);
			w.Write(s.IsOn);
			writeMatrix(s.PositionMatrix, w);
			writeMatrix(s.RotationMatrix, w);
			w.Write((double)s.Scale);
			w.Write((int)s.type);
			writeVector3(s.WorldPosition, w);
            writeVector3(s.hotSpot.Center, w);
            w.Write((double)s.hotSpot.Radius);            
        }

        /// <summary>
        /// Branch matrices, scale and transform take 392 bytes, then each of the six spots writes
        /// its hung flag before its data, so a branch takes 392 + 6 × 482 = 3284 bytes.
        /// </summary>
        private void writeBranch(Branch b, BinaryWriter w)
        {
            writeMatrix(b.displacement, w);
			writeMatrix(b.Rotation, w);
			w.Write((double)b.Scale);
			writeMatrix(b.Transform, w);
            for (int i = 0; i < 3; i++)
            {
                w.Write(b.glassBalls[i].IsHanging);
                writeSpot(b.glassBalls[i], w);
            }
            for (int i = 0; i < 3; i++)
            {
                w.Write(b.lights[i].IsHanging);
                writeSpot(b.lights[i], w);
            }
        }

        /// <summary>
        /// Writes the 44 branches in index order with no header or count, 144496 bytes in all;
        /// closing the writer closes the stream too.
        /// </summary>
        public void Save(Stream s)
        {
            BinaryWriter w = new BinaryWriter(s);
            for (int i = 0; i < branches.Length; i++)
            {
                writeBranch(branches[i], w);
            }
            w.Close();
        }

        private Color readColor(BinaryReader r)
        {
            Color c = Color.White;
            c.R = r.ReadByte();
            c.G = r.ReadByte();
            c.B = r.ReadByte();
            c.A = r.ReadByte();
            return c;
        }

        private Vector3 readVector3(BinaryReader r)
        {
            Vector3 v = Vector3.Zero;
            v.X = (float)r.ReadDouble();
            v.Y = (float)r.ReadDouble();
            v.Z = (float)r.ReadDouble();
            return v;
        }
        /// <summary>
        /// Fills the matrix in the same row order writeMatrix uses; each value was a float written
        /// as a double, so narrowing it back gives the same value.
        /// </summary>
        private Matrix readMatrix(BinaryReader r)
        {
            Matrix m = Matrix.Identity;

            m.M11 = (float)r.ReadDouble();
            m.M12 = (float)r.ReadDouble();
            m.M13 = (float)r.ReadDouble();
            m.M14 = (float)r.ReadDouble();
            m.M21 = (float)r.ReadDouble();
            m.M22 = (float)r.ReadDouble();
            m.M23 = (float)r.ReadDouble();
            m.M24 = (float)r.ReadDouble();
            m.M31 = (float)r.ReadDouble();
            m.M32 = (float)r.ReadDouble();
            m.M33 = (float)r.ReadDouble();
            m.M34 = (float)r.ReadDouble();
            m.M41 = (float)r.ReadDouble();
            m.M42 = (float)r.ReadDouble();
            m.M43 = (float)r.ReadDouble();
            m.M44 = (float)r.ReadDouble();
            return m;
        }

        private void readSpot(GlassBall s, BinaryReader r)
        {
            s.BallColor = readColor(r);
            s.Direction = readVector3(r);
            s.displacement = readMatrix(r);
            s.IsOn = r.ReadBoolean();
            s.PositionMatrix = readMatrix(r);
            s.RotationMatrix = readMatrix(r);
            s.Scale = (float)r.ReadDouble();
            s.type = (TheTree.DecorationType) r.ReadInt32();
            s.WorldPosition = readVector3(r);
            // C# evaluates arguments left to right, so the centre is read before the radius,
            // matching writeSpot.
            s.hotSpot = new BoundingSphere(readVector3(r), (float)r.ReadDouble());
        }

        /// <summary>
        /// Overwrites an existing branch and its spot objects in place, so the branch must already
        /// have three ornament spots and three light spots; its spring, Name and Index keep their
        /// current values.
        /// </summary>
        private void readBranch(Branch b, BinaryReader r)
        {
            b.displacement = readMatrix(r);
            b.Rotation = readMatrix(r);
            b.Scale = (float)r.ReadDouble();
            b.Transform = readMatrix(r);
            for (int i = 0; i < 3; i++)
            {
                b.glassBalls[i].IsHanging = r.ReadBoolean();
                readSpot(b.glassBalls[i], r);
            }
            for (int i = 0; i < 3; i++)
            {
                b.lights[i].IsHanging = r.ReadBoolean();
                readSpot(b.lights[i], r);
            }
        }
        /// <summary>
        /// Reads the 44 branches in the order Save wrote them, closes the stream, then rebuilds the
        /// neighbour lights and navigation links, which the file does not contain.
        /// </summary>
        public void Load(Stream s)
        {
            BinaryReader r = new BinaryReader(s);
            for (int i = 0; i < branches.Length; i++)
            {
                readBranch(branches[i], r);
            }
            r.Close();
            recalculateLights();
            recalculateHotSpots();
        }
    }
}
