// Stand-in for the native mesher wildmeshing-rhino, which can't be had here: the four exports
// that fTetWrap calls, handing the tetrahedralization to Debian's TetGen library.
// The target edge length is edge_length_r times the input's bounding-box diagonal; each tet's
// volume is capped at that of a regular tet of that edge. The fTetWild-only tuning values
// (epsilon, stopQuality, max_its, stage, stop_p, skip_simplify and GetTets' flags) have no TetGen
// counterpart: they are accepted and not used.
// Debian's TetGen 1.5.0 fails (an assertion, or refinement that never ends) on input with
// cospherical points, such as a cylinder or an octahedron, so each input point is first moved by at
// most 1e-9 of the diagonal while it is meshed.
#include <tetgen.h>
#include <algorithm>
#include <cmath>
#include <cstdio>
#include <cstdlib>
#include <map>
#include <random>
#include <vector>

struct FTet
{
    std::vector<double> verts;
    std::vector<int> tris;
    double edgeLengthR;
    tetgenio out;
};

template <typename T>
static T *CopyOut(const std::vector<T> &v)
{
    // malloc'd, so that Marshal.FreeCoTaskMem frees it under Mono
    T *p = (T *)malloc(std::max<size_t>(1, v.size()) * sizeof(T));
    std::copy(v.begin(), v.end(), p);
    return p;
}

extern "C" {

void *MakeFTet(double *verts, int vertsNum, int *tris, int trisNum, int stopQuality, int max_its, int stage,
               int stop_p, double epsilon, double edge_length_r, int skip_simplify)
{
    auto *tet = new FTet();
    tet->verts.assign(verts, verts + vertsNum * 3);
    tet->tris.assign(tris, tris + trisNum * 3);
    tet->edgeLengthR = edge_length_r;
    return tet;
}

void *Tetrahedralize(void *handle)
{
    auto *tet = (FTet *)handle;
    tetgenio in;
    in.firstnumber = 0;
    in.numberoffacets = (int)tet->tris.size() / 3;
    in.facetlist = new tetgenio::facet[in.numberoffacets];
    for (int i = 0; i < in.numberoffacets; i++)
    {
        tetgenio::facet &f = in.facetlist[i];
        tetgenio::init(&f);
        f.numberofpolygons = 1;
        f.polygonlist = new tetgenio::polygon[1];
        tetgenio::init(&f.polygonlist[0]);
        f.polygonlist[0].numberofvertices = 3;
        f.polygonlist[0].vertexlist = new int[3];
        std::copy(&tet->tris[i * 3], &tet->tris[i * 3] + 3, f.polygonlist[0].vertexlist);
    }

    double diagonal2 = 0;
    for (int axis = 0; axis < 3; axis++)
    {
        double lo = INFINITY, hi = -INFINITY;
        for (size_t i = axis; i < tet->verts.size(); i += 3)
            lo = std::min(lo, tet->verts[i]), hi = std::max(hi, tet->verts[i]);
        diagonal2 += (hi - lo) * (hi - lo);
    }
    double diagonal = std::sqrt(diagonal2), edge = tet->edgeLengthR * diagonal;
    std::mt19937 random(1);
    std::uniform_real_distribution<double> jitter(-1e-9 * diagonal, 1e-9 * diagonal);
    in.numberofpoints = (int)tet->verts.size() / 3;
    in.pointlist = new REAL[tet->verts.size()];
    for (size_t i = 0; i < tet->verts.size(); i++)
        in.pointlist[i] = tet->verts[i] + jitter(random);
    char switches[64];
    snprintf(switches, sizeof switches, "pqQa%.17g", edge * edge * edge / (6 * std::sqrt(2.0)));
    try
    {
        tetrahedralize(switches, &in, &tet->out);
        // The input points come first in the output and get their own coordinates back.
        std::copy(tet->verts.begin(), tet->verts.end(), tet->out.pointlist);
    }
    catch (int)
    {
        // TetGen throws its exit code on a failed input; the result then holds no tets.
    }
    return tet;
}

void GetTets(void *handle, double **verts, int *vertsNum, int **tets, int *tetsNum, int **tris, int *trisNum,
             int smoothOpenBoundary, int floodFill, int manifoldSurface, int useInputForWn,
             int correctSurfaceOrientation, int allMesh)
{
    tetgenio &out = ((FTet *)handle)->out;
    std::vector<double> v(out.pointlist, out.pointlist + out.numberofpoints * 3);
    std::vector<int> t(out.tetrahedronlist, out.tetrahedronlist + out.numberoftetrahedra * 4);

    // A boundary triangle is a tet face that no other tet shares; it is wound to face into its
    // tet, so that the caller's Flip turns it outward.
    std::map<std::vector<int>, std::vector<int>> faces;
    for (size_t i = 0; i < t.size(); i += 4)
        for (int skip = 0; skip < 4; skip++)
        {
            std::vector<int> tri, key;
            for (int k = 0; k < 4; k++)
                if (k != skip)
                    tri.push_back(t[i + k]);
            const double *a = &v[tri[0] * 3], *b = &v[tri[1] * 3], *c = &v[tri[2] * 3], *d = &v[t[i + skip] * 3];
            double u[3], w[3], n[3], dot = 0;
            for (int k = 0; k < 3; k++)
                u[k] = b[k] - a[k], w[k] = c[k] - a[k];
            for (int k = 0; k < 3; k++)
                n[k] = u[(k + 1) % 3] * w[(k + 2) % 3] - u[(k + 2) % 3] * w[(k + 1) % 3];
            for (int k = 0; k < 3; k++)
                dot += n[k] * (d[k] - a[k]);
            if (dot < 0)
                std::swap(tri[1], tri[2]);
            key = tri;
            std::sort(key.begin(), key.end());
            auto found = faces.find(key);
            if (found == faces.end())
                faces.emplace(key, tri);
            else
                faces.erase(found);
        }
    std::vector<int> boundary;
    for (auto &f : faces)
        boundary.insert(boundary.end(), f.second.begin(), f.second.end());

    *verts = CopyOut(v);
    *vertsNum = (int)v.size();
    *tets = CopyOut(t);
    *tetsNum = (int)t.size();
    *tris = CopyOut(boundary);
    *trisNum = (int)boundary.size();
}

void DelTet(void *handle)
{
    delete (FTet *)handle;
}
}
