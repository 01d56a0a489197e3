/*
 * Value types that modules publish as outputs, plus the enum whose names tag each output's type in
 * Cthread.outputs. XY, XYU and QLine are serializable and are saved with the solution;
 * CommonResult and MeasuredPoint are not marked serializable.
 */
using System;

namespace ZenviNo
{
    /// <summary>输出的数据类型</summary>
    public enum DataType { 图像, 坐标, 直线, 浮点, 布尔, 轮廓, 点集 }

    [Serializable]
    public class XY
    {
        public double X;
        public double Y;
    }

    [Serializable]
    public class XYU
    {
        public XY Point = new XY();
        public double U;
    }

    [Serializable]
    public class QLine
    {
        public XY 起点 = new XY();
        public XY 终点 = new XY();
    }

    public class CommonResult
    {
        public int ProjectId;
        public string Tooltype;
        public double Q_ROW;
        public double Q_COL;
        public double Q_Angle;
    }

    /// <summary>测点与到拟合直线的距离</summary>
    public class MeasuredPoint
    {
        public double row;
        public double col;
        public double distance;
    }
}
