/*
 * Builds positions for a ship formation. Each private generator lays out count local offsets
 * around (0,0) on the XY plane, and GenerateFormation chooses one by type, rotates every offset
 * about the Z axis and moves it to origin. Neighbours are mostly 1.5 units apart. The generators
 * share no state, only RandomFormation gives a different result on each call, and
 * LinkedRingFormation can return more positions than count.
 */
using UnityEngine;
using System.Collections.Generic;
public static class FormationManager
{
    // 入口：生成阵型位置
    public static Vector3[] GenerateFormation(
        BattleManager.FormationType type,
        int count,
        Vector3 origin,
        float rotationAngle = 0f)
    {
        Vector3[] positions;

        switch (type)
        {
            case BattleManager.FormationType.Grid:
                positions = GridFormation(count);
                break;
            case BattleManager.FormationType.Random:
                positions = RandomFormation(count);
                break;
            case BattleManager.FormationType.CraneWing:
                positions = CraneWingFormation(count);
                break;
            case BattleManager.FormationType.Turtle:
                positions = TurtleFormation(count);
                break;
            case BattleManager.FormationType.TwinSnake:
                positions = TwinSnakeFormation(count);
                break;
            case BattleManager.FormationType.LinkedRing:
                positions = LinkedRingFormation(count);
                break;
            case BattleManager.FormationType.ArrowHead:
                positions = ArrowHeadFormation(count);
                break;
            case BattleManager.FormationType.ArrowLine:
                positions = ArrowLineFormation(count);
                break;
            default:
                positions = GridFormation(count);
                break;
        }
        // Rotation is about the local (0,0), not the formation's centre, and happens before the
        // shift. Example: rotationAngle 90 turns the offset (1.5, 0) into (0, 1.5), which lands at
        // origin + (0, 1.5).
        Quaternion rot = Quaternion.Euler(0, 0, rotationAngle);
        for (int i = 0; i < positions.Length; i++)
        {
            positions[i] = origin + rot * positions[i];
        }

        return positions;
    }

    // 网格阵型
    private static Vector3[] GridFormation(int count)
    {
        var list = new List<Vector3>();
        // Columns are the rounded-up square root; rows fill left to right and step downward.
        // Example: count 5 gives 3 columns and offsets (0,0), (1.5,0), (3,0), (0,-1.5),
        // (1.5,-1.5); count 0 gives an empty array.
        int cols = Mathf.CeilToInt(Mathf.Sqrt(count));

        for (int i = 0; i < count; i++)
        {
            int x = i % cols;
            int y = i / cols;
            list.Add(new Vector3(x * 1.5f, -y * 1.5f, 0f));
        }
        return list.ToArray();
    }

    // 随机阵型
    private static Vector3[] RandomFormation(int count)
    {
        var list = new List<Vector3>();
        for (int i = 0; i < count; i++)
        {
            // Positions are drawn by UnityEngine.Random from a 10 by 6 box around (0,0), so ships
            // may overlap.
            list.Add(new Vector3(
                Random.Range(-5f, 5f),
                Random.Range(-3f, 3f),
                0f
            ));
        }
        return list.ToArray();
    }

    private static Vector3[] CraneWingFormation(int count)
    {
        List<Vector3> positions = new List<Vector3>();
        for (int i = 0; i < count; i++)
        {
            // t starts at -count/2, and x = |t|*1.5 folds the line into a V that opens toward +x.
            // Example: count 4 gives t = -2, -1, 0, 1 and offsets (3,-3), (1.5,-1.5), (0,0),
            // (1.5,1.5), so the lower arm holds one more ship.
            float t = (float)i - count / 2f;
            Vector3 p = new Vector3(Mathf.Abs(t) * 1.5f, t * 1.5f, 0f);
            positions.Add(p);
        }
        return positions.ToArray();
    }
    private static Vector3[] TurtleFormation(int count)
    {
        List<Vector3> positions = new List<Vector3>();
        // The radius is the rounded-up square root of count, and ships are spaced evenly by angle
        // around one circle. Example: count 9 gives radius 3 and a 40-degree step; with count 0
        // the loop never runs, so the division by count is never reached.
        int radius = Mathf.CeilToInt(Mathf.Sqrt(count));

        for (int i = 0; i < count; i++)
        {
            float angle = (float)i * Mathf.PI * 2 / count;
            Vector3 p = new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f);
            positions.Add(p);
        }
        return positions.ToArray();
    }

    /// <summary>
    /// 双头蛇阵：在中心左右两侧各放置一条三角形的蛇，
    /// 最终绕阵型中心统一旋转90度。
    /// </summary>
    private static Vector3[] TwinSnakeFormation(int count)
    {

        Debug.Log("启用双头蛇阵型...");   // 用于确认是否执行当前阵型 
        List<Vector3> positions = new List<Vector3>();

        // 拆分成两条蛇
        int countA = count / 2;
        int countB = count - countA;

        // 间隔参数，可自行调整
        float headOffsetX = 6f;  // 头部与中心相隔的水平距离
        float rowSpacingY = 1.5f;  // 每一行之间的竖直间距
        float colSpacingX = 1.5f;  // 每一列之间的水平间距

        // This turn is applied about the formation's own centre before GenerateFormation adds
        // rotationAngle, so the snakes placed left and right here end up below and above the
        // centre.
        float rotationDeg = 90f; // 旋转角度

        // A 蛇：头在左侧(-headOffsetX)，每行多一个
        List<Vector3> snakeA = new List<Vector3>();
        {
            // Row r holds r + 1 ships, so L rows hold L(L+1)/2, which for L = ceil(sqrt(2n)) is
            // always at least n; the index check cuts the last row short. Example: countA 4 gives
            // 3 rows holding 1, 2 and 1 ships.
            int layers = Mathf.CeilToInt(Mathf.Sqrt(2 * countA));
            int index = 0;
            for (int row = 0; row < layers && index < countA; row++)
            {
                int colsInRow = Mathf.Min(row + 1, countA - index);
                // 让这一行的方块水平居中
                float rowCenterOffset = (colsInRow - 1) * colSpacingX * 0.5f;
                float yPos = row * rowSpacingY;

                for (int col = 0; col < colsInRow; col++)
                {
                    float xPos = -headOffsetX + col * colSpacingX - rowCenterOffset;
                    snakeA.Add(new Vector3(xPos, yPos, 0f));
                    index++;
                }
            }
        }

        // B 蛇：头在右侧(headOffsetX)，每行多一个
        List<Vector3> snakeB = new List<Vector3>();
        {
            int layers = Mathf.CeilToInt(Mathf.Sqrt(2 * countB));
            int index = 0;
            for (int row = 0; row < layers && index < countB; row++)
            {
                int colsInRow = Mathf.Min(row + 1, countB - index);
                float rowCenterOffset = (colsInRow - 1) * colSpacingX * 0.5f;
                float yPos = row * rowSpacingY;

                for (int col = 0; col < colsInRow; col++)
                {
                    float xPos = headOffsetX + col * colSpacingX - rowCenterOffset;
                    snakeB.Add(new Vector3(xPos, yPos, 0f));
                    index++;
                }
            }
        }

        // 合并 A、B 两条蛇，形成初步横向排布
        List<Vector3> combined = new List<Vector3>();
        combined.AddRange(snakeA);
        combined.AddRange(snakeB);

        // 计算阵型中心点
        Vector3 center = Vector3.zero;
        foreach (var p in combined)
        {
            center += p;
        }
        center /= combined.Count;

        // 最终的旋转矩阵，绕 Z 轴旋转
        Quaternion rot = Quaternion.Euler(0, 0, rotationDeg);

        // 每个点绕阵型中心旋转 rotationDeg 度
        for (int i = 0; i < combined.Count; i++)
        {
            // Example: count 2 puts A at (-6,0) and B at (6,0), the centre is (0,0), and the turn
            // moves them to (0,-6) and (0,6).
            Vector3 pos = center + rot * (combined[i] - center);
            positions.Add(pos);
        }

        return positions.ToArray();
    }

    /// <summary>
    /// 连环阵：左右两个相邻的圆环。
    /// </summary>
    private static Vector3[] LinkedRingFormation(int count)
    {
        var list = new List<Vector3>();

        float ringRadius = 3f; // 每个圈的半径
        float ringSpacing = 8f; // 两个圈中心点的水平距离（要 ≥ ringRadius*2）

        // The left ring gets the rounded-down half; with count 1 that is 0, so its loop never runs
        // and its angle division is never reached.
        int half = count / 2;
        int rest = count - half;

        // 左圈中心
        Vector3 centerLeft = new Vector3(-ringSpacing / 2, 0f, 0f);
        // 右圈中心
        Vector3 centerRight = new Vector3(ringSpacing / 2, 0f, 0f);

        // 1) 排列左圈
        for (int i = 0; i < half; i++)
        {
            float angle = i * Mathf.PI * 2f / half;
            Vector3 offset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * ringRadius;
            list.Add(centerLeft + offset);
        }

        // 2) 排列右圈
        for (int i = 0; i < rest; i++)
        {
            float angle = i * Mathf.PI * 2f / rest;
            Vector3 offset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * ringRadius;
            list.Add(centerRight + offset);
        }

        // 3) 船多时在两圈之间再插入几艘（最多 6 个，count/4 个）
        if (count > 12)
        {
            // count > 12 makes count/4 at least 3, so tangentCount - 1 below is never zero. These
            // points are added on top of the ring ships, so the array holds count + tangentCount
            // positions.
            int tangentCount = Mathf.Min(6, count / 4);
            for (int i = 0; i < tangentCount; i++)
            {
                // 沿半圆弧等距排列
                float t = (float)i / (tangentCount - 1);
                float angle = Mathf.Lerp(Mathf.PI, 0f, t);
                // Combined with the 0.3 factor, the arc has radius (4 + 3) * 0.3 = 2.1 around
                // (0,0) and sweeps the upper half from pi to 0. Example: count 16 gives four
                // points at (-2.1,0), (-1.05,1.82), (1.05,1.82), (2.1,0).
                Vector3 offset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f)
                               * (ringSpacing / 2 + ringRadius);
                // 乘以 0.3 让这些点紧凑一些
                list.Add(offset * 0.3f);
            }
        }

        return list.ToArray();
    }

    // “集火箭头”：前进型菱形聚拢
    private static Vector3[] ArrowHeadFormation(int count)
    {
        var list = new List<Vector3>();
        for (int i = 0; i < count; i++)
        {
            // Ship i sits in column floor(sqrt(i)): column 0 holds i=0, column 1 holds i 1..3,
            // column 2 holds i 4..8. Within a column, y = i - layer*layer - layer runs from -layer
            // to layer, one ship per step.
            int layer = (int)Mathf.Sqrt(i);
            // Column layer holds 2*layer+1 ships, so the wedge widens toward +x and a partial last
            // column fills from its bottom. Example: i = 5 gives layer 2 and y = 5 - 4 - 2 = -1,
            // so the offset is (3, -1.5).
            list.Add(
                new Vector3(
                    layer,
                    i - layer * layer - layer,
                    0f
                ) * 1.5f
            );
        }
        return list.ToArray();
    }

    // —— 5. 攻防一体（箭矢）：整列前行，后排略宽以覆盖
    private static Vector3[] ArrowLineFormation(int count)
    {
        var list = new List<Vector3>();

        // 纵向行距（后排往后退多少），及同排水平距离
        float vgap = 1.5f;
        float hgap = 1.5f;

        int placed = 0;
        int row = 0;

        while (placed < count)
        {
            // 每一排比前一排多 1 个
            int cols = row + 1;
            // The last row is cut to the ships left. Example: count 5 gives rows of 1, 2 and 2,
            // and the third row's rowOffset of 0.75 puts its ships at x = -0.75 and 0.75, y = -3.
            if (placed + cols > count)
                cols = count - placed;

            // 让这一排居中：水平偏移量
            float rowOffset = (cols - 1) * hgap * 0.5f;
            float yOffset = -row * vgap;

            for (int i = 0; i < cols; i++)
            {
                float xOffset = i * hgap - rowOffset;
                list.Add(new Vector3(xOffset, yOffset, 0f));
                placed++;
            }
            row++;
        }

        return list.ToArray();
    }
}
