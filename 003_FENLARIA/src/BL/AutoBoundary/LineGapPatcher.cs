/*
 * Closes gaps between boundary lines by joining each free endpoint to a nearby line that lies
 * within gapAccuracy. ConnectAll runs up to maxPasses passes. Each pass gathers the free ends of
 * the current working list, picks candidate lines near each end, and tries three joins in order: a
 * snap to a parallel line, a ray intersection with a DirectLine or ArcLine, and a bridge to a
 * perpendicular line. AdjustLineEndTo, ExtendToPoint and WithPointAccuracyOrSelf all work on that
 * one shared list, replacing lines with new instances and snapping computed points onto existing
 * endpoints. After every pass the list is resegmented by LineSplitter.SplitLines, and a pass that
 * makes no join ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FENLARIA.SL;

namespace FENLARIA.BL.AutoBoundary;

public static class LineGapPatcher
{
    // =================== DIAGNOSTIKA / POMŮCKY ===================

    private static bool WithinGapAccuracy(Point2D a, Point2D b, double gapAccuracy)
        => a.GetDistanceTo(b) <= gapAccuracy;

    private record CandidateChoice(BaseLine Line, int Priority, double Dist, Point2D Pu, bool WasOnSegment, bool CreatedPoint, string Reason);

    // =================== HLAVNÍ VEŘEJNÁ METODA ===================

    /// <param name="maxPasses">Kolika iteracemi máme projít (běžně ~20 stačí).</param>
    /// <param name="coneAngleDeg">Úhel kužele podél ukazatele (DEFAULT 20°).</param>
    /// <param name="strictForwardFirst">Pokud true, nejdřív hledáme striktně v kuželu ukazatele a po neúspěchu mezi všemi kandidáty; jinak jen v kuželu (mezi všemi, pokud je kužel prázdný).</param>
    public static List<BaseLine> ConnectAll(
        List<BaseLine> sourceLines,
        double gapAccuracy,
        int maxPasses = 20,
        double coneAngleDeg = 20,
        bool strictForwardFirst = true)
    {
        // The null-conditional count lets this log run before the null check without throwing; a
        // null list is logged as lines=0.
        LogSrv.Instance.Debug(
            $"[ConnectAll] Start: lines={sourceLines?.Count ?? 0}, gap={gapAccuracy.ToString("F3", CultureInfo.InvariantCulture)}, " +
            $"maxPasses={maxPasses}, cone={coneAngleDeg.ToString("F1", CultureInfo.InvariantCulture)}°, " +
            $"strictForwardFirst={strictForwardFirst}");

        // Null and empty input both return a fresh empty list rather than the caller's list.
        if (sourceLines is null)
        {
            LogSrv.Instance.Warn("[ConnectAll] sourceLines is null → vracím prázdný seznam.");
            return new List<BaseLine>();
        }

        if (sourceLines.Count == 0)
        {
            LogSrv.Instance.Warn("[ConnectAll] sourceLines is empty → vracím prázdný seznam.");
            return new List<BaseLine>();
        }

        // The List constructor copies only the references, so the Add and Remove calls below never
        // touch the caller's list. New lines are built instead of changing existing ones.
        var result = new List<BaseLine>(sourceLines);  // Pracovní kopie
        // This fixed tolerance is separate from gapAccuracy. It serves the zero-direction check,
        // the on-segment and support tests, and the endpoint-snapping radius.
        double tol = 0.01;
        // The cone tests take a cosine rather than an angle; with the default 20° this is about
        // 0.940.
        double cosCone = Math.Cos(coneAngleDeg * Math.PI / 180.0);

        for (int pass = 0; pass < maxPasses; pass++)
        {
            // Set when any end in this pass is joined; a pass that stays false stops the loop
            // after resegmentation.
            bool changed = false;

            // Free ends are recomputed from the current list at the start of every pass. ToList
            // freezes the set, so lines added during the pass get no ends of their own until the
            // next pass.
            var allFreeEnds = LineEnds.GetFreeEnds(result, 1e-2).ToList();

            LogSrv.Instance.Debug($"[PASS {pass + 1}] Free endpoints count = {allFreeEnds.Count}");
            // Leaves before SplitLines, so a list with no free ends is returned as it was after
            // the previous pass.
            if (allFreeEnds.Count == 0)
            {
                LogSrv.Instance.Debug("[PASS] Už žádné volné konce, končím.");
                break;
            }

            foreach (var end in allFreeEnds)
            {
                // An end whose line was replaced earlier in this pass is left for the next pass.
                if (!result.Contains(end.Line))
                    continue;

                var origin = end.Point;
                // Zde se používá end.DirectionOut(), NE end.Line.GetDirection():
                var dir = end.DirectionOut();
                // An end whose outward direction is shorter than tol cannot define a ray or a
                // cone, so nothing is tried for it.
                if (Geo.Len(dir) < tol)
                {
                    LogSrv.Instance.Debug("[TASK] Přeskakuji task kvůli nulovému směru.");
                    continue;
                }

                var endDir = end.Line.GetDirection();
                // Non-parallel DirectLines that either endpoint of the current line already lies
                // on, within tol, form a T-junction with it. They are dropped from the candidates,
                // and any join point that falls on one is rejected.
                var tSupports = result
                    .OfType<DirectLine>()
                    .Where(dl => dl != end.Line &&
                                 (Geo.IsOnSegmentOrVertex(end.Line.StartPoint, dl.StartPoint, dl.EndPoint, tol) ||
                                  Geo.IsOnSegmentOrVertex(end.Line.EndPoint, dl.StartPoint, dl.EndPoint, tol)) &&
                                 !Geo.IsParallel(endDir, dl.GetDirection()))
                    .ToList();

                if (tSupports.Count > 0)
                    LogSrv.Instance.Debug($"[TASK] T-exception kandidáti (t-support): {tSupports.Count}");

                // Leží bod na některé z t-support čar?
                bool isFullySupported(Point2D q)
                {
                    // With no supports nothing can be "fully supported", so every join point
                    // passes this filter.
                    if (tSupports.Count == 0) return false;
                    foreach (var s in tSupports)
                    {
                        if (Geo.IsOnSegmentOrVertex(q, s.StartPoint, s.EndPoint, tol))
                            return true;
                    }
                    return false;
                }
                
                // 1) Zkandidátuj všechny oponentní čáry, minus aktuální a supporty
                var candidatesAll = result
                    .Where(l => !ReferenceEquals(l, end.Line))
                    .Where(l => !tSupports.Contains(l))
                    .Where(l =>
                    {
                        // For a DirectLine, the origin must be within gapAccuracy of the segment
                        // itself, with no extra tolerance.
                        if (l is DirectLine dl)
                        {
                            var distSeg = Geo.DistancePointToSegment(origin, dl.StartPoint, dl.EndPoint);
                            return distSeg <= gapAccuracy;
                        }
                        if (l is ArcLine al)
                        {
                            // For an arc, the nearer of two distances is used: to the chord
                            // between its endpoints, and to the circle. An origin 1.98 from the
                            // centre of a radius-2 arc has distRad 0.02. The arc test gets an
                            // extra tol of slack.
                            var distArc = Geo.DistancePointToSegment(origin, al.StartPoint, al.EndPoint);
                            var distRad = Math.Abs(origin.GetDistanceTo(al.GetCircleCenter()) - al.GetRadius());
                            return Math.Min(distArc, distRad) <= (gapAccuracy + tol);
                        }
                        // Line types other than DirectLine and ArcLine never become candidates.
                        return false;
                    })
                    .ToList();

                // 2) Výběr kandidátů v kuželu
                var candidatesInCone = candidatesAll
                    .Where(l =>
                    {
                        // A candidate is in the cone if either endpoint is. A DirectLine also
                        // counts when the point ClosestPointOnLine returns for the origin is in
                        // the cone; arcs are judged by their endpoints only.
                        if (Geo.InCone(origin, dir, l.StartPoint, cosCone)) return true;
                        if (Geo.InCone(origin, dir, l.EndPoint, cosCone)) return true;

                        if (l is DirectLine dl)
                        {
                            var closest = Geo.ClosestPointOnLine(origin, dl.StartPoint, dl.EndPoint);
                            return Geo.InCone(origin, dir, closest, cosCone);
                        }
                        return false;
                    })
                    .ToList();

                LogSrv.Instance.Debug($"[TASK] Kandidáti: total={candidatesAll.Count}, inCone={candidatesInCone.Count}");

                bool candidateFound = false;

                // Pomocná metoda: pokusí se v dané množině čar najít “první” průsečík a napojit.
                bool TryConnectWith(IEnumerable<BaseLine> cands, bool enforceCone)
                {
                    // A null or empty candidate set joins nothing and reports false.
                    var candList = cands?.ToList() ?? new List<BaseLine>();
                    if (candList.Count == 0)
                    {
                        LogSrv.Instance.Debug("[TASK] Žádní kandidáti k napojení.");
                        return false;
                    }

                    // (0) Speciální t-exception – rovnoběžná čára
                    var tExcep = candList
                        .OfType<DirectLine>()
                        .Select(dl2 =>
                        {
                            // Only candidates parallel to the current line take part in this step.
                            // The join point is the closest point to the origin, snapped to an
                            // existing endpoint within tol. It is rejected if it lies on a
                            // support, falls outside the cone when enforced, or is beyond
                            // gapAccuracy. The nearest survivor wins.
                            var dir1 = end.Line.GetDirection();
                            var dir2 = dl2.GetDirection();
                            if (!Geo.IsParallel(dir1, dir2)) return null;

                            var closestPoint = Geo.ClosestPointOnLine(origin, dl2.StartPoint, dl2.EndPoint);
                            var connectPt = WithPointAccuracyOrSelf(result, closestPoint, tol);

                            if (isFullySupported(connectPt))
                                return null;

                            if (enforceCone && !Geo.InCone(origin, dir, connectPt, cosCone))
                                return null;
                            if (!WithinGapAccuracy(origin, connectPt, gapAccuracy))
                                return null;

                            bool onSeg = Geo.IsPointOnSegment(connectPt, dl2.StartPoint, dl2.EndPoint, 1e-2);
                            return new { dl = dl2, foot = connectPt, onSeg, dist = origin.GetDistanceTo(connectPt) };
                        })
                        .Where(x => x != null)
                        .OrderBy(x => x!.dist)
                        .FirstOrDefault();

                    // The current line is left as it is, and a new bridge is added from the free
                    // end to the foot. The bridge takes the target's ElementId, thickness and
                    // offset but keeps the current line's BoundaryType.
                    if (tExcep?.dl != null && tExcep.foot != null)
                    {
                        var dl = tExcep.dl;
                        var foot = tExcep.foot;
                        bool onSeg = tExcep.onSeg;

                        // Vytvoříme “rovný prodloužák” z původního end.Point k foot
                        result.Add(new DirectLine(
                            dl.ElementId,
                            origin,
                            foot,
                            dl.WallThickness,
                            dl.Offset)
                        {
                            BoundaryType = end.Line.BoundaryType
                        });

                        // Pokud foot neleží na dl, prodloužíme dl k foot
                        if (!onSeg)
                        {
                            // When the foot lies off the target segment, the target is replaced by
                            // a copy stretched to reach it, so the bridge meets a real segment.
                            var parts = ExtendToPoint(dl, foot);
                            result.Remove(dl);
                            result.Add(parts);
                        }

                        LogSrv.Instance.Debug($"[TASK] t-exception hit dist={tExcep.dist.ToString("F3", CultureInfo.InvariantCulture)}");
                        return true;
                    }
                    else if (tExcep != null)
                    {
                        LogSrv.Instance.Warn("[TASK] t-exception nebyl nalezen (null).");
                    }

                    // (1) Průsečík přímky → segment
                    foreach (var l in candList)
                    {
                        if (l is DirectLine dl2)
                        {
                            // The helper returns null for parallel or skipped cases and for hits
                            // behind the origin, so those candidates fall through to the
                            // perpendicular step.
                            var (onSeg, pInt, skip) = LineLineIntersection(origin, dir, dl2.StartPoint, dl2.EndPoint);
                            if (skip || pInt == null)
                                continue;

                            var rawPu = pInt;
                            // Snapping onto an existing endpoint within tol keeps points that
                            // should coincide exactly equal, so free-end detection and splitting
                            // later see them as one.
                            var Pu = WithPointAccuracyOrSelf(result, rawPu, tol);
                            if (isFullySupported(Pu) || !WithinGapAccuracy(origin, Pu, gapAccuracy))
                                continue;

                            // 1) Posun konce aktuální čáry do Pu:
                            AdjustLineEndTo(
                                result,
                                end,
                                Pu,
                                keepElementId: true
                            );

                            // 2) prodloužení cílové čáry (jen pokud průsečík neleží na úsečce)
                            if (!onSeg)
                            {
                                var parts = ExtendToPoint(dl2, Pu);
                                result.Remove(dl2);
                                result.Add(parts);
                            }

                            LogSrv.Instance.Debug("[TASK] Našli jsme průsečík s DirectLine → napojeno.");
                            return true;
                        }
                        else if (l is ArcLine al)
                        {
                            // An arc target is never extended. Only the current line is moved to
                            // the hit point, or bridged to it when the current line is itself an
                            // arc.
                            var (interOk, inter) = Geo.RayArcIntersection(origin, dir, al);
                            if (interOk)
                            {
                                var rawPu2 = inter;
                                var Pu2 = WithPointAccuracyOrSelf(result, rawPu2, tol);
                                if (WithinGapAccuracy(origin, Pu2, gapAccuracy))
                                {
                                    AdjustLineEndTo(
                                        result,
                                        end,
                                        Pu2,
                                        keepElementId: true
                                    );
                                    LogSrv.Instance.Debug("[TASK] Našli jsme průsečík s ArcLine → napojeno.");
                                    return true;
                                }
                            }
                        }
                    }

                    // (2) DirectLine kolmá → kolmý přespoj
                    foreach (var dl2 in candList.OfType<DirectLine>())
                    {
                        // Requires a dot product within 1e-3 of zero. If the directions are unit
                        // vectors, that is an angle within about 0.06° of 90°.
                        var d1 = end.Line.GetDirection();
                        var d2 = dl2.GetDirection();
                        if (Math.Abs(Geo.Dot(d1, d2)) > 1e-3)
                            continue;

                        var closestPoint = Geo.ClosestPointOnLine(origin, dl2.StartPoint, dl2.EndPoint);
                        var raw = closestPoint;
                        var pClose = WithPointAccuracyOrSelf(result, raw, tol);
                        if (isFullySupported(pClose))
                            continue;

                        if (enforceCone && !Geo.InCone(origin, dir, pClose, cosCone))
                            continue;
                        if (!WithinGapAccuracy(origin, pClose, gapAccuracy))
                            continue;

                        var onSeg = Geo.IsPointOnSegment(pClose, dl2.StartPoint, dl2.EndPoint, 1e-2);
                        // The bridge takes the target's ElementId, wall thickness and offset, but
                        // keeps the current line's BoundaryType.
                        var cross1 = new DirectLine(dl2.ElementId, origin, pClose, dl2.WallThickness, dl2.Offset)
                        {
                            BoundaryType = end.Line.BoundaryType
                        };

                        // If the point is on the segment, only the bridge is added. If not, the
                        // target is first replaced by its extended copy so that the bridge ends on
                        // it.
                        if (onSeg)
                        {
                            result.Add(cross1);
                        }
                        else
                        {
                            var parts = ExtendToPoint(dl2, pClose);
                            result.Remove(dl2);
                            result.Add(parts);
                            result.Add(cross1);
                        }

                        LogSrv.Instance.Debug("[TASK] parallel line snap");
                        return true;
                    }
                    return false;
                }

                // 3) Výběr větve podle strictForwardFirst
                if (!candidatesInCone.Any() && !strictForwardFirst)
                {
                    candidateFound = TryConnectWith(candidatesAll, enforceCone: false);
                }
                else if (strictForwardFirst)
                {
                    candidateFound = TryConnectWith(candidatesInCone, enforceCone: true);

                    // 4) Pokud v kuželu nebylo nic, 2. větev
                    if (!candidateFound)
                        candidateFound = TryConnectWith(candidatesAll, enforceCone: false);
                }
                else
                {
                    candidateFound = TryConnectWith(candidatesInCone, enforceCone: true);
                }

                if (candidateFound)
                {
                    changed = true;
                }
                else
                {
                    LogSrv.Instance.Debug("[TASK] žádný průsečík/t-exception – neřešíme");
                }
            }

            // 5) <-- PŘESNÝ reseg po připojení:
            result = LineSplitter.SplitLines(result, true);

            // Checked only after the resegmentation above, so the result of the last pass is
            // always split, even when nothing changed.
            if (!changed)
            {
                LogSrv.Instance.Debug($"[PASS {pass + 1}] Nezměněno → Konec.");
                break;
            }
        }

        LogSrv.Instance.Debug($"[ConnectAll] TOTAL OUTPUT lines = {result.Count}");
        return result;
    }

    // =================== POMOCNÉ METODY ===================

    /// <summary>
    /// Průsečík nekonečné přímky z bodu origin ve směru dir s přímkou se1→se2.
    /// Vrací (leží na úsečce?, bodPrůsečíku?, skip?).
    /// </summary>
    private static (bool onSegment, Point2D? inter, bool skip) LineLineIntersection(
        Point2D origin,
        Point2D dir,
        Point2D se1,
        Point2D se2)
    {
        // The ray is passed as an infinite line through origin and origin+dir, so the hit can lie
        // in either direction until the dot test below.
        var (hasInter, inter, skip) = Geo.LineLineIntersection(
            origin, Geo.Add(origin, dir),
            se1, se2
        );
        if (skip)
        {
            return (false, null, true);
        }
        if (!hasInter)
            return (false, null, false);
        var toInter = Geo.Sub(inter, origin);
        // Keeps hits ahead of the origin, with 1e-2 of slack. With dir (1,0), a hit at
        // origin−(0.005,0) gives a dot of −0.005 and is kept. The negated form also rejects a NaN
        // dot.
        if (!(Geo.Dot(toInter, dir) >= -1e-2))
            return (false, null, false);

        // A hit beyond the segment is still returned, with onSegment false, so the caller can
        // extend the target to it.
        var onSeg = Geo.IsPointOnSegment(inter, se1, se2, 1e-2);
        return (onSeg, inter, false);
    }

    /// <summary>
    /// Posune volný konec čáry do bodu target; u oblouku přidá spojovací DirectLine.
    /// </summary>
    private static void AdjustLineEndTo(
        List<BaseLine> allLines,
        LineEnds.EndRef end,
        Point2D target,
        bool keepElementId)
    {
        if (end.Line is DirectLine dl)
        {
            // With keepElementId false the new line gets an empty ElementId; every call in
            // ConnectAll passes true.
            var elementId = keepElementId ? dl.ElementId : string.Empty;
            // Only the endpoint named by end.Kind moves to target; the other endpoint, thickness,
            // offset and BoundaryType are carried over.
            var adjusted = end.Kind == LineEnds.EndKind.Start
                ? new DirectLine(elementId, target, dl.EndPoint, dl.WallThickness, dl.Offset)
                : new DirectLine(elementId, dl.StartPoint, target, dl.WallThickness, dl.Offset);
            adjusted.BoundaryType = dl.BoundaryType;
            // The moved line is appended at the end of the list, so line order changes with every
            // adjustment.
            allLines.Remove(dl);
            allLines.Add(adjusted);
            return;
        }

        if (end.Line is ArcLine al)
        {
            // An arc keeps its shape, and a straight bridge from its free end to the target is
            // added instead. Other line types are left unchanged.
            allLines.Add(new DirectLine(end.Line.ElementId, end.Point, target, al.WallThickness, al.Offset)
            {
                BoundaryType = end.Line.BoundaryType
            });
        }
    }

    /// <summary>
    /// Replaces whichever endpoint is closer to p, with ties replacing the start. For (0,0)–(10,0)
    /// and p=(12,0): d1=12 and d2=2, so the result is (0,0)–(12,0).
    /// </summary>
    private static DirectLine ExtendToPoint(DirectLine dl2, Point2D p)
    {
        var d1 = dl2.StartPoint.GetDistanceTo(p);
        var d2 = dl2.EndPoint.GetDistanceTo(p);
        return d1 <= d2
            ? new DirectLine(dl2.ElementId, p, dl2.EndPoint, dl2.WallThickness, dl2.Offset) { BoundaryType = dl2.BoundaryType }
            : new DirectLine(dl2.ElementId, dl2.StartPoint, p, dl2.WallThickness, dl2.Offset) { BoundaryType = dl2.BoundaryType };
    }

    /// <summary>
    /// Pokud k1 je v gapAccuracy od některého endpointu line, vrátí ten endpoint; jinak k1.
    /// </summary>
    private static Point2D WithPointAccuracyOrSelf(
        List<BaseLine> allLines,
        Point2D k1,
        double gapAccuracy)
    {
        // Finds the single nearest endpoint over all lines; the strict < keeps the first one found
        // on ties. ConnectAll passes tol (0.01) here, not its own gapAccuracy. An empty list
        // leaves minDist at MaxValue and returns k1.
        var best = k1;
        double minDist = double.MaxValue;

        foreach (var ln in allLines)
        {
            var d0 = k1.GetDistanceTo(ln.StartPoint);
            if (d0 < minDist)
            {
                minDist = d0;
                best = ln.StartPoint;
            }
            var d1 = k1.GetDistanceTo(ln.EndPoint);
            if (d1 < minDist)
            {
                minDist = d1;
                best = ln.EndPoint;
            }
        }

        return (minDist <= gapAccuracy) ? best : k1;
    }
}
