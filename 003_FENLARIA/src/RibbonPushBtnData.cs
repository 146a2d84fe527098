/*
 * Settable description of one ribbon push button: identifier, caption, command type, and images
 * given either as resource names or as ready ImageSource objects.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Windows;
using System.Windows.Media;
using FENLARIA.Utils;

namespace FENLARIA;

/// <summary>
///     Ribbon按钮基本信息
/// </summary>
public class RibbonPushBtnData
{
    public string Name { get; set; }

    public string Text { get; set; }

    public Type CmdType { get; set; }

    public string ImgName { get; set; }

    public string LargeImgName { get; set; }

    public ImageSource LargeImgSource { get; set; }

    public ImageSource ImgSource { get; set; }
}
