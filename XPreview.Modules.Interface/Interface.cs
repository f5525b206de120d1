// The contract between the host program and the preview modules it loads
using System;
using System.Windows.Forms;

namespace XPreview.Modules.Interface
{
	/// <summary>
	/// What the host calls on a module. The module names, fills and shows the menu item that the
	/// host hands to LoadFile.
	/// </summary>
	public interface IModule
	{
		ModuleInformation Information { get; }
		void LoadFile(string Filename, ref MenuItem parentMenu);
		void SaveFile();
		void SaveFileAs(string Filename);
		void CloseFile();
	}

	/// <summary>
	/// Value types throughout, so a module can write each field of its own copy in place.
	/// </summary>
	public struct ModuleInformation
	{
		public Guid Guid;
		public string Name;
		public string Description;
		public string Author;
		public VersionInformation Version;
		public bool Configurable;
		public SupportInformation[] Supports;
		public SizeInformation Size;
		public FileInformation File;
		public ErrorInformation Error;
	}

	public struct VersionInformation
	{
		public int Major;
		public int Minor;
		public int Build;
	}

	public struct SupportInformation
	{
		public AssemblyInformation Assembly;
		public bool Viewing;
		public bool Editing;
	}

	public struct AssemblyInformation
	{
		public string InternalName;
		public string FileVersion;
	}

	public struct SizeInformation
	{
		public int Width;
		public int Height;
	}

	public struct FileInformation
	{
		public string Filename;
		public FileStatus Status;
	}

	public struct FileStatus
	{
		public bool Loaded;
		public bool Changed;
	}

	public struct ErrorInformation
	{
		public string Description;
	}
}
