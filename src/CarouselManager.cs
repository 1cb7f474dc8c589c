/*
 * Keeps one link per carousel slot, filled from promotional items, and rotates ElementManager's
 * five-slide carousel every five seconds with matching dot highlights. It also opens the current
 * slide's link in the system's default handler. Slot indices are shared across Links, the carousel
 * and its dots.
 */
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CyriBex
{
    class CarouselManager
    {
        public List<string> Links;

        public CarouselManager()
        {
            Links = new() {
                "",
                "",
                "",
                "",
                ""
            };
        }

        public async void DownloadImages(S3Manager S3Manager, ElementManager EManager, LauncherConfig_PromotionalItem[] PromotionalItems)
        {
            foreach (LauncherConfig_PromotionalItem item in PromotionalItems)
            {
                S3Manager.DownloadConfigPromoImage(item.image);
                // carousel_id is 1-based, so an item with carousel_id 2 fills slot 1.
                EManager.SetCarouselImage(item.carousel_id - 1, item.image);

                // Links has five entries, so a carousel_id above 5 leaves no link.
                if(Links.Count > item.carousel_id - 1)
                {
                    Links[item.carousel_id - 1] = item.url;
                }
            }
        }

        public void Rotate(ElementManager EManager)
        {
            var timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(5000)
            };
            timer.Tick += (sender, e) =>
            {
                // Index 4 is the fifth and last slide, so the carousel wraps to the first.
                if (EManager.Carousel.SelectedIndex != 4)
                {
                    EManager.Carousel.Next();
                }
                else
                {
                    EManager.Carousel.SelectedIndex = 0;
                }

                // Dims every dot, then brightens the one for the slide now shown.
                foreach (Avalonia.Controls.Shapes.Ellipse CarDot in EManager.CarouselDots)
                {
                    CarDot.Opacity = 0.30f;
                }

                EManager.CarouselDots[EManager.Carousel.SelectedIndex].Opacity = 1.0f;
            };
            timer.Start();
        }

        public void OpenCarouselPage(ElementManager EManager)
        {
            // Guards the index, and skips a slot that received no promotional item, whose link stays
            // empty.
            if (Links.Count > EManager.Carousel.SelectedIndex && Links[EManager.Carousel.SelectedIndex] != "")
            {
                // UseShellExecute hands the URL to the operating system's default handler instead
                // of starting it as a program.
                Process.Start(new ProcessStartInfo(Links[EManager.Carousel.SelectedIndex])
                {
                    UseShellExecute = true
                });
            }
        }
    }
}
