/*
 * Repository model for a reading position: chapter index, float progress, server id, credential
 * level key, and separate update and sync timestamps.
 */
using CyriLia.Framework.Repository;
using System;

namespace CyriLia.Framework.Manager.Epub
{
	public interface IEpubHistoryReading : IModel, IModelBase
	{
		int ChapterIndex { get; set; }
		float ProgressPercent { get; set; }
		int ServerId { get; set; }
		int CredentialLevelFK { get; set; }
        DateTime LastUpdate { get; set; }
        DateTime LastSync { get; set; }
	}
}
