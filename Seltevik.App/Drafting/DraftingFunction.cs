/*
 * Base for the drafting tools. Model and ViewModel are static, so every tool shares the one
 * drafting view, which must be set before use; Profile, Material and DraftingList are read through
 * them on each access.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using System.Collections.Generic;

using Seltevik.App.Core;
using devDept.Eyeshot.Translators;
using static System.Net.Mime.MediaTypeNames;
using devDept.Geometry;
using Seltevik.Core.Util;
using System.Windows.Controls;
using System.Windows;
using Seltevik.App.ViewModels;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight;
using Seltevik.Core.Material;
using Seltevik.Core.Data;
using Seltevik.Localization;

namespace Seltevik.App.Drafting{
    public class DraftingFunction
    {
        
        public static DraftingModel Model { get; set; }
        public static DraftingViewModel ViewModel { get; set; }
        public Profile? Profile => ViewModel?.Profile;
        public Material? Material => ViewModel?.Profile?.MaterialData;
        protected List<Entity> DraftingList => Model.DraftingList;
        /// <summary>
        /// Does nothing unless a tool overrides it.
        /// </summary>
        public virtual void Execute(){}
        public DraftingFunction(){}

    }
}
