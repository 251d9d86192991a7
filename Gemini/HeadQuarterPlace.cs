/*
 * Wraps one headquarters grid cell's server entity and caches the facility and level-spec entities
 * looked up from its facility id. UpdateEntity re-reads the cell by its stored coordinates,
 * refreshes both caches in that order and notifies subscribers through OnUpdateEntity. Status
 * flags come from the cell state, and several of them (unlockable, enhanceable, busy) query the
 * headquarters, area and player services each time they are read. LoadResourceAsync must run
 * before FacilityImage and FacilityIcon hold sprites.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.HeadQuarter;
using GeServerAgent.Model.Service;
using System;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using TimeServer = GeServerAgent.ServerProvider;

namespace Gemini
{
    public class HeadQuarterPlace
    {
        readonly Subject<HeadQuarterPlace> onUpdateEntity = new Subject<HeadQuarterPlace>();
        HeadQuarterPlaceEntity entity;
        HeadQuarterFacilityEntity facilityEntity;
        HeadQuarterFacilitySpecEntity facilitySpecEntity;

        public HeadQuarterPlace(HeadQuarterPlaceEntity entity)
        {
            // Coordinates are kept as floats and cast back to int in UpdateEntity to find the same
            // cell again.
            position = new Vector2(entity.PositionX, entity.PositionY);
            this.entity = entity;
            // Entity must be assigned first, because both lookups read its facility id and level;
            // a null id leaves the cache null.
            UpdateFacilityEntity();
            UpdateFacilitySpecEntity();
            this.onUpdateEntity.OnNext(this);
        }

        public Vector2 position;

        public HeadQuarterPlaceEntity Entity
        {
            get { return this.entity; }
        }

        public HeadQuarterFacilityEntity FacilityEntity
        {
            get { return this.facilityEntity; }
        }

        public HeadQuarterFacilitySpecEntity FacilitySpecEntity
        {
            get { return this.facilitySpecEntity; }
        }

        public IObservable<HeadQuarterPlace> OnUpdateEntity => this.onUpdateEntity;

        public void UpdateEntity()
        {
            this.entity = HeadQuarterService.Instance.FindPlace((int)position.x, (int)position.y);
            UpdateFacilityEntity();
            UpdateFacilitySpecEntity();
            this.onUpdateEntity.OnNext(this);
        }

        public void UpdateFacilityEntity()
        {
            this.facilityEntity = entity.FacilityId == null ? null : HeadQuarterService.Instance.FindFacility(entity.FacilityId.Value);
        }

        public void UpdateFacilitySpecEntity()
        {
            this.facilitySpecEntity = entity.FacilityId == null ? null : HeadQuarterService.Instance.FindFacilitySpec(entity.FacilityId.Value, entity.FacilityLevel);
        }

        public long? FacilityId => this.entity.FacilityId;
        /// <summary>
        /// Locked or constructing cells count as having no facility even when a facility id is set,
        /// which also makes IsTemple, IsStable and IsMaxLevel false for them.
        /// </summary>
        public bool HasFacility => this.facilityEntity != null && !IsLocked && !IsConstructing;
        public bool IsFacilityVisible => (this.facilityEntity != null && !IsConstructing) || IsUnlockable;
        public Sprite FacilityImage { get; private set; }
        public Sprite FacilityIcon { get; private set; }
        public bool IsOpened => this.entity.State == HeadQuarterPlaceState.Opened;
        public bool IsConstructing => this.entity.State == HeadQuarterPlaceState.Constructing;
        public bool IsEnhancing => this.entity.State == HeadQuarterPlaceState.Enhancing;
        public bool IsLocked => this.entity.State == HeadQuarterPlaceState.Locked;
        public bool IsMaxLevel => HasFacility && this.entity.FacilityLevel == facilityEntity.MaxLevel;
        public bool IsStable => HasFacility && this.facilityEntity.IsStable;
        /// <summary>
        /// Hidden means locked with no way to unlock; a locked temple that can be unlocked is still
        /// drawn (see IsFacilityVisible).
        /// </summary>
        public bool IsHided => IsLocked && !IsUnlockable;
        public bool IsSelectable => !IsLocked;
        public bool IsRunning => IsConstructing || IsEnhancing;
        public bool IsFinished => IsRunning && Progress >= 1;
        public bool IsSwappable => !IsLocked && !IsStable;
        public bool IsTemple => HasFacility && this.facilityEntity.FacilityType == HeadQuarterFacilityType.Temple;

        public bool IsUnlockable
        {
            get
            {
                if (IsLocked && this.facilityEntity != null && this.facilityEntity.FacilityType == HeadQuarterFacilityType.Temple)
                {
                    // Unlocking depends on the level-1 construction record: with no record the
                    // result is false, otherwise the record's required area must be challengeable.
                    var newConstructions = HeadQuarterService.Instance.FindConstruction(this.entity.FacilityId.Value, 1);
                    if (newConstructions == null) return false;
                    return AreaService.Instance.IsChallengeableArea(newConstructions.RequiredAreaId, StageDifficulty.None);
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsEnhanceable
        {
            get
            {
                if (IsLocked) return false;
                if (!HasFacility) return false;
                if (IsRunning) return false;
                if (IsMaxLevel) return false;
                // This scans every place, so any construction or enhancement elsewhere in the
                // headquarters blocks enhancing this one; the next level must also be
                // constructable.
                if (IsConstructingOrEnhancing) return false;
                return HeadQuarterService.Instance.IsConstructable(this.entity.FacilityId.Value, this.entity.FacilityLevel + 1);
            }
        }

        public bool IsConstructingOrEnhancing
        {
            get
            {
                return HeadQuarterService.Instance.GetAllPlaces().Any(place =>
                    place.State == HeadQuarterPlaceState.Constructing ||
                    place.State == HeadQuarterPlaceState.Enhancing);
            }
        }

        /// <summary>
        /// レベル解放により拡張できない施設かどうか
        /// </summary>
        public bool IsEnhanceLocked
        {
            get
            {
                if (!HasFacility) return false;
                // Only the facility with id 1010 is gated, and only until the HeadquarterSmith
                // content is unlocked.
                if (FacilityId != 1010L) return false;
                return PlayerService.Instance.IsUnlockedContents(ContentsType.HeadquarterSmith) == false;
            }
        }

        public TimeSpan TotalTime => this.entity.EndAt - this.entity.StartAt;
        public TimeSpan WaitingTime => this.entity.EndAt - TimeService.Instance.NowOnServer;
        public float Progress
        {
            get
            {
                DateTime now = TimeServer.Model.Time.NowOnServer;
                var total = TotalTime.TotalSeconds;
                // A zero-length job counts as 0 before its start and 1 from then on, which avoids
                // dividing by zero.
                if (total == 0) return now < this.entity.StartAt ? 0 : 1;
                // Otherwise the result is elapsed time over total time, clamped to 0..1: start
                // 10:00, end 10:10 and now 10:05 give 300 / 600 = 0.5. It stays at 1 past the end,
                // which makes IsFinished true.
                return Mathf.Clamp((float)((now - this.entity.StartAt).TotalSeconds / total), 0, 1);
            }
        }

        public async Task LoadResourceAsync(HeadQuarterModel hq, FacilityImageManager imageModel)
        {
            // Empty or under-construction cells get the stage's open-space sprite and no icon;
            // otherwise both sprites are fetched, image first and then icon.
            if (this.facilityEntity != null && this.entity.State != HeadQuarterPlaceState.Constructing)
            {
                FacilityImage = await imageModel.GetFacilitySprite(this.facilityEntity.ImageResourceId);
                FacilityIcon = await imageModel.GetFacilityIconSprite(this.facilityEntity.IconResourceId);
            }
            else
            {
                FacilityImage = hq.StageData.OpenSpace;
                FacilityIcon = null;
            }
        }
    }
}
