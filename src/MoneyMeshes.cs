/*
 * Swaps the game's dollar coin and bill meshes for generated shapes sized from the originals'
 * bounds, so one flat currency texture can cover them. ReplaceMesh tests a renderer's shared mesh
 * with IsAtlasMoneyMesh, builds a cylinder (CreateCoin) or a box (CreateBill) through Build, and
 * caches the result by the original name. PrepareMaterial strips a material down to one plain
 * texture, and IsCoinMesh tells the two kinds apart.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CurrencyChanger2;

public static class MoneyMeshes
{
    /// <summary>
    /// Marks generated meshes so a mesh that was already swapped is never rebuilt from its own
    /// bounds.
    /// </summary>
    private const string GeneratedPrefix = "CurrencyChanger_";
    /// <summary>
    /// Keyed by the original mesh name, so every renderer with that name gets the mesh built from
    /// the bounds of the first one seen.
    /// </summary>
    private static readonly Dictionary<string, Mesh> cache = new Dictionary<string, Mesh>();
    /// <summary>
    /// Each cap has a center plus 49 rim vertices, and the last repeats the first so the UV circle
    /// closes. The side adds 98 more.
    /// </summary>
    private const int CoinSegments = 48;

    public static bool IsAtlasMoneyMesh(Mesh mesh)
    {
        if (mesh == null) return false;
        string name = mesh.name;
        if (name.StartsWith(GeneratedPrefix)) return false;
        return name.StartsWith("SM_Coin_") || (name.StartsWith("SM_") && name.EndsWith("_Dollar"));
    }

    public static bool ReplaceMesh(Renderer renderer)
    {
        MeshFilter filter = renderer.GetComponent<MeshFilter>();
        if (filter == null || filter.sharedMesh == null) return false;
        Mesh original = filter.sharedMesh;
        if (original.name.StartsWith(GeneratedPrefix)) return true;
        if (!IsAtlasMoneyMesh(original)) return false;

        // A cached mesh that Unity has destroyed compares equal to null, so it is rebuilt here.
        if (!cache.TryGetValue(original.name, out Mesh mesh) || mesh == null)
        {
            Bounds box = original.bounds;
            // The coin radius is the larger horizontal extent. For example, extents (0.010, 0.002,
            // 0.012) give radius 0.012 and a cylinder 0.004 thick, while bills become a box of the
            // same extents.
            mesh = original.name.StartsWith("SM_Coin_")
                ? CreateCoin(Mathf.Max(box.extents.x, box.extents.z), box.extents.y, box.center)
                : CreateBill(box.extents, box.center);
            mesh.name = GeneratedPrefix + original.name;
            // Keeps the cached mesh from being freed by unused-asset cleanup.
            mesh.hideFlags = HideFlags.DontUnloadUnusedAsset;
            cache[original.name] = mesh;
        }
        filter.sharedMesh = mesh;
        return true;
    }

    /// <summary>
    /// Resets tiling and offset so the 0–1 UVs of the generated meshes show the whole texture, and
    /// removes normal, gloss and occlusion maps along with their keywords. Each property is checked
    /// first because the shader may lack it, and both smoothness names are set.
    /// </summary>
    public static void PrepareMaterial(Material material, bool coin)
    {
        material.mainTextureScale = Vector2.one;
        material.mainTextureOffset = Vector2.zero;
        if (material.HasProperty("_BumpMap"))
            material.SetTexture("_BumpMap", null);
        if (material.HasProperty("_MetallicGlossMap"))
            material.SetTexture("_MetallicGlossMap", null);
        if (material.HasProperty("_SpecGlossMap"))
            material.SetTexture("_SpecGlossMap", null);
        if (material.HasProperty("_OcclusionMap"))
            material.SetTexture("_OcclusionMap", null);
        material.DisableKeyword("_NORMALMAP");
        material.DisableKeyword("_METALLICSPECGLOSSMAP");
        material.DisableKeyword("_SPECGLOSSMAP");
        material.DisableKeyword("_OCCLUSIONMAP");
        if (material.HasProperty("_Metallic"))
            material.SetFloat("_Metallic", coin ? 0.75f : 0f);
        if (material.HasProperty("_Smoothness"))
            material.SetFloat("_Smoothness", coin ? 0.55f : 0.2f);
        if (material.HasProperty("_Glossiness"))
            material.SetFloat("_Glossiness", coin ? 0.55f : 0.2f);
    }

    /// <summary>
    /// Uses Contains rather than StartsWith, so it also matches generated names such as
    /// CurrencyChanger_SM_Coin_… after ReplaceMesh has run.
    /// </summary>
    public static bool IsCoinMesh(Renderer renderer)
    {
        MeshFilter filter = renderer.GetComponent<MeshFilter>();
        return filter != null && filter.sharedMesh != null && filter.sharedMesh.name.Contains("SM_Coin_");
    }

    private static Mesh CreateCoin(float radius, float halfHeight, Vector3 center)
    {
        List<Vector3> vertices = new List<Vector3>();
        List<Vector3> normals = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> triangles = new List<int>();
        // Maps a rim angle to a UV circle centered at 0.5. The mirror flag flips u for the bottom
        // cap, which is seen from the other side.
        Vector2 UvAt(float cos, float sin, float scale, bool mirror) =>
            new Vector2(0.5f + (mirror ? -cos : cos) * 0.5f * scale, 0.5f + sin * 0.5f * scale);

        for (int face = 0; face < 2; face++)
        {
            bool top = face == 0;
            float y = top ? halfHeight : -halfHeight;
            int center0 = vertices.Count;
            vertices.Add(center + new Vector3(0f, y, 0f));
            normals.Add(top ? Vector3.up : Vector3.down);
            uvs.Add(new Vector2(0.5f, 0.5f));
            for (int i = 0; i <= CoinSegments; i++)
            {
                float angle = i * Mathf.PI * 2f / CoinSegments;
                float cos = Mathf.Cos(angle);
                float sin = Mathf.Sin(angle);
                vertices.Add(center + new Vector3(cos * radius, y, sin * radius));
                normals.Add(top ? Vector3.up : Vector3.down);
                uvs.Add(UvAt(cos, sin, 1f, !top));
            }
            for (int i = 0; i < CoinSegments; i++)
            {
                int a = center0 + 1 + i, b = a + 1;
                // Opposite winding per cap keeps each fan facing along its own normal.
                if (top) { triangles.Add(center0); triangles.Add(b); triangles.Add(a); }
                else { triangles.Add(center0); triangles.Add(a); triangles.Add(b); }
            }
        }

        // Side vertices come in pairs, top then bottom at the same angle. Each pair shares the
        // outward normal and a UV at 0.96 of the cap radius, so the rim takes the color just
        // inside the texture's circle edge.
        int side = vertices.Count;
        for (int i = 0; i <= CoinSegments; i++)
        {
            float angle = i * Mathf.PI * 2f / CoinSegments;
            float cos = Mathf.Cos(angle);
            float sin = Mathf.Sin(angle);
            Vector3 normal = new Vector3(cos, 0f, sin);
            Vector2 uv = UvAt(cos, sin, 0.96f, false);
            vertices.Add(center + new Vector3(cos * radius, halfHeight, sin * radius));
            normals.Add(normal); uvs.Add(uv);
            vertices.Add(center + new Vector3(cos * radius, -halfHeight, sin * radius));
            normals.Add(normal); uvs.Add(uv);
        }
        for (int i = 0; i < CoinSegments; i++)
        {
            // a and b are the top and bottom vertices at step i, and c and d are the same at step
            // i+1. The two triangles form one outward-facing quad of the strip.
            int a = side + i * 2, b = a + 1, c = a + 2, d = a + 3;
            triangles.Add(a); triangles.Add(c); triangles.Add(b);
            triangles.Add(c); triangles.Add(d); triangles.Add(b);
        }
        return Build(vertices, normals, uvs, triangles);
    }

    private static Mesh CreateBill(Vector3 extents, Vector3 center)
    {
        List<Vector3> vertices = new List<Vector3>();
        List<Vector3> normals = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> triangles = new List<int>();
        // Maps x from -extents.x..extents.x to u 1..0 and z from -extents.z..extents.z to v 1..0,
        // so for example corner (extents.x, extents.z) gives UV (0, 0).
        Vector2 Uv(float x, float z) => new Vector2(0.5f - x / (2f * extents.x), 0.5f - z / (2f * extents.z));

        void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal,
            Vector2 ua, Vector2 ub, Vector2 uc, Vector2 ud)
        {
            int i = vertices.Count;
            vertices.Add(center + a); vertices.Add(center + b); vertices.Add(center + c); vertices.Add(center + d);
            for (int n = 0; n < 4; n++) normals.Add(normal);
            uvs.Add(ua); uvs.Add(ub); uvs.Add(uc); uvs.Add(ud);
            // Chooses the winding from the corner order so each quad's front faces the given
            // normal.
            if (Vector3.Dot(Vector3.Cross(b - a, c - a), normal) >= 0f)
            {
                triangles.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
            }
            else
            {
                triangles.AddRange(new[] { i, i + 2, i + 1, i, i + 3, i + 2 });
            }
        }

        Vector3 p(float sx, float sy, float sz) => new Vector3(sx * extents.x, sy * extents.y, sz * extents.z);
        Vector2 U(float sx, float sz) => Uv(sx * extents.x, sz * extents.z);

        // The top and bottom faces carry the full image. On the four sides the UVs collapse to a
        // single edge row or column; for example, the forward face has v = 0 at every corner.
        Quad(p(-1, 1, -1), p(1, 1, -1), p(1, 1, 1), p(-1, 1, 1), Vector3.up, U(-1, -1), U(1, -1), U(1, 1), U(-1, 1));
        Quad(p(-1, -1, -1), p(1, -1, -1), p(1, -1, 1), p(-1, -1, 1), Vector3.down, U(-1, -1), U(1, -1), U(1, 1), U(-1, 1));
        Quad(p(-1, -1, 1), p(1, -1, 1), p(1, 1, 1), p(-1, 1, 1), Vector3.forward, U(-1, 1), U(1, 1), U(1, 1), U(-1, 1));
        Quad(p(-1, -1, -1), p(1, -1, -1), p(1, 1, -1), p(-1, 1, -1), Vector3.back, U(-1, -1), U(1, -1), U(1, -1), U(-1, -1));
        Quad(p(1, -1, -1), p(1, -1, 1), p(1, 1, 1), p(1, 1, -1), Vector3.right, U(1, -1), U(1, 1), U(1, 1), U(1, -1));
        Quad(p(-1, -1, -1), p(-1, -1, 1), p(-1, 1, 1), p(-1, 1, -1), Vector3.left, U(-1, -1), U(-1, 1), U(-1, 1), U(-1, -1));

        return Build(vertices, normals, uvs, triangles);
    }

    private static Mesh Build(List<Vector3> vertices, List<Vector3> normals, List<Vector2> uvs, List<int> triangles)
    {
        Mesh mesh = new Mesh
        {
            vertices = vertices.ToArray(),
            normals = normals.ToArray(),
            uv = uvs.ToArray(),
            triangles = triangles.ToArray()
        };
        mesh.RecalculateBounds();
        mesh.RecalculateTangents();
        return mesh;
    }
}
