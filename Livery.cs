/*
 * Describes one livery inside an aircraft directory: its title, its texture, panel and thumbnail
 * names, and its UI and ATC strings. Paths are derived from the aircraft directory on request. The
 * texture directory and thumbnail path are computed once and then kept in fields. Instances sort
 * by category directory, then aircraft directory name, title and variation. Equality stays
 * reference-based.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace BellaRia
{
	public class Livery : IComparable<Livery>
	{
		public List<string> acdata;
		public DirectoryInfo aircraftdir;
		public string title;
		public string textureName;
		public string panelName;
		public string thumbnailName;

        /// <summary>
        /// Filled by getTextureDirectory. Once set, later changes to textureName do not alter it.
        /// </summary>
        private string textureDirectory;

		public string atcAirline = "";
		public string atcParkingTypes = "";
		public string thumbFile;
		public string uiVariation = "";
		public string uiType = "";

		public string categoryDir = "";


		public Livery(DirectoryInfo aircraftdir)
		{
			this.title = "";
			this.aircraftdir = aircraftdir;
			this.acdata = new List<string>();

			textureName = null;
			panelName = null;
			thumbnailName = null;

			// The category is the name of the aircraft directory's parent folder.
			categoryDir = aircraftdir.Parent.Name;
		}

		public bool hasPanel()
		{
			if (this.panelName == null)
				return false;

			// Checks for <aircraftdir>/panel.<panelName>/panel.cfg.
			return File.Exists(this.aircraftdir.FullName + Path.DirectorySeparatorChar + "panel." + this.panelName + Path.DirectorySeparatorChar + "panel.cfg");
		}

		public bool hasTextureDirectory()
		{
			if (this.textureName == null)
				return false;

			return Directory.Exists(this.getTextureDirectory());
		}

		public bool hasThumbnailFile()
		{
			return File.Exists(this.getThumbnailFile());
		}

		/// <summary>
		/// A non-empty thumbnailName is resolved against the aircraft directory. Otherwise, a set
		/// textureName points to thumbnail.jpg in the texture directory. With neither, the result
		/// stays null and hasThumbnailFile reports false. The first non-null result is cached.
		/// </summary>
		public string getThumbnailFile()
		{
			if (this.thumbFile == null)
			{
				if (this.thumbnailName != null && this.thumbnailName.Length > 0)
					this.thumbFile = System.IO.Path.GetFullPath(this.aircraftdir.FullName + Path.DirectorySeparatorChar + thumbnailName);
				else if (this.textureName != null)
					this.thumbFile = this.getTextureDirectory() + Path.DirectorySeparatorChar + "thumbnail.jpg";
			}

			return this.thumbFile;
		}

		/// <summary>
		/// An empty textureName gives the plain texture folder, and A gives texture.A. textureName
		/// must be non-null on the first call, which both callers check.
		/// </summary>
		public string getTextureDirectory()
		{
			if (this.textureDirectory == null)
			{
				textureDirectory = this.aircraftdir.FullName + Path.DirectorySeparatorChar + "texture";
				if (textureName.Length > 0)
					textureDirectory += "." + textureName;
			}

			return this.textureDirectory;
		}

		/// <summary>
		/// The fields are lowercased but the filter is not, so a filter containing uppercase
		/// letters finds no match. A null or empty filter accepts everything.
		/// </summary>
		public bool ApplyFilter(string filter)
		{
			if (filter == null || filter.Length == 0)
				return true;

			if (title.ToLower().Contains(filter))
				return true;

			if (uiVariation.ToLower().Contains(filter))
				return true;

			if (aircraftdir.Name.ToLower().Contains(filter))
				return true;

			return false;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			Livery other = obj as Livery;
			if (other == null)
				return false;

			// object.Equals compares references, so two instances for the same folder and title
			// are unequal; GetHashCode agrees.
			return base.Equals(other);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public int CompareTo(Livery compareLivery)
		{
			if (compareLivery == null)
				return 1;

			// Each later key is consulted only when all earlier keys tie.
			int sortOrder = categoryDir.CompareTo(compareLivery.categoryDir);
			if (sortOrder == 0)
				sortOrder = aircraftdir.Name.CompareTo(compareLivery.aircraftdir.Name);
			if (sortOrder == 0)
				sortOrder = title.CompareTo(compareLivery.title);
			if (sortOrder == 0)
				sortOrder = uiVariation.CompareTo(compareLivery.uiVariation);

			return sortOrder;
		}
	}
}
