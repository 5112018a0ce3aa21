/*
 * Defines the preset tables and option handling for a WMA audio encoder configuration. The tables
 * hold every fixed encoder setting as a wma_config, grouped by rate control and pass count into
 * wma_config_group arrays, one array per mode (Standard, Professional, Lossless). Each preset
 * carries a 32-bit uid that packs the settings version, mode, pass count, bitrate type and a
 * 12-bit position. That uid is the value kept in the "setting_id" option. Three user-facing
 * options (version, method, settings) are kept in step with it in both directions: set_config_uid
 * builds a uid from the options, and get_config_by_uid splits a uid back into them. The shared
 * field index_in_config_group carries the chosen group position from get_config_list to
 * get_config_by_uid.
 */
using System;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations.Handlers
{
    /// <summary>
    /// Encoder handler that maps between one packed preset uid and three option values, and fills
    /// the settings option's item list from the static preset tables. All table data is static and
    /// shared by every instance; only the four Option references and index_in_config_group are per
    /// instance.
    /// </summary>
    public class WindowsMediaAudioEncoder : AudioEncoderConfiguration
    {
        #region consts
        
        private const int ALLOW_2PASS_MODES = 0;

	    // high-level mode masks & shifts
	    private const uint WMA_SETTINGS_MASK						= (uint)0xf << WMA_SETTINGS_SHIFT;		// bits [31-28]
	    /// <summary>
	    /// The settings version takes the top nibble, so a version-1 uid is at least 0x10000000.
	    /// </summary>
	    private const int WMA_SETTINGS_SHIFT						= 28;
	
	    /// <summary>
	    /// Evaluates to 0x10000000. Every table uid adds this, so no preset uid is ever 0, and
	    /// set_config_uid can use 0 to mean no match.
	    /// </summary>
	    private const uint WMA_SETTINGS_V1						= (uint)0x1 << WMA_SETTINGS_SHIFT;		// WMA settings version 1

	    /// <summary>
	    /// Mask 0x0F000000. get_config_by_uid applies it and shifts right by WMA_MODE_SHIFT to
	    /// recover a wma_mode value.
	    /// </summary>
	    private const uint WMA_MODE_MASK							= (uint)0xf << WMA_MODE_SHIFT;			// bits [27-24]
	    /// <summary>
	    /// The mode nibble sits directly below the version nibble.
	    /// </summary>
	    private const int WMA_MODE_SHIFT							= 24;
	
	    /// <summary>
	    /// Standard mode is 0, so a standard uid has zero in its mode nibble. It can still be told
	    /// apart from an empty uid by the version bit.
	    /// </summary>
	    private const uint WMA_MODE_WMA_STD						= (uint)0x0 << WMA_MODE_SHIFT;
	    /// <summary>
	    /// Evaluates to 0x01000000. After shifting down, it equals wma_mode.k_wma_mode_professional
	    /// (1).
	    /// </summary>
	    private const uint WMA_MODE_WMA_PRO						= (uint)0x1 << WMA_MODE_SHIFT;
	    /// <summary>
	    /// Evaluates to 0x02000000. It decodes to wma_mode.k_wma_mode_lossless (2).
	    /// </summary>
	    private const uint WMA_MODE_WMA_LLM						= (uint)0x2 << WMA_MODE_SHIFT;

	    /// <summary>
	    /// Mask 0x00F00000, used by get_config_by_uid to read the pass count back out of a uid.
	    /// </summary>
	    private const uint WMA_PASS_INFO_MASK						= (uint)0xf << WMA_PASS_INFO_SHIFT;		// bits [23-20]
	    /// <summary>
	    /// The pass info nibble starts at bit 20.
	    /// </summary>
	    private const int WMA_PASS_INFO_SHIFT						= 20;
	
	    /// <summary>
	    /// Evaluates to 0x00100000. Shifted down, it equals wma_pass_info.k_one_pass (1), so the
	    /// decoded nibble can be cast straight to the enum.
	    /// </summary>
	    private const uint WMA_PASS_INFO_1PASS					= (uint)0x1 << WMA_PASS_INFO_SHIFT;
	    /// <summary>
	    /// Evaluates to 0x00200000. It decodes to wma_pass_info.k_two_pass (2).
	    /// </summary>
	    private const uint WMA_PASS_INFO_2PASS					= (uint)0x2 << WMA_PASS_INFO_SHIFT;

	    /// <summary>
	    /// Mask 0x000F0000. The nibble it selects is cast to wma_bitrate_type when a uid is
	    /// decoded.
	    /// </summary>
	    private const uint WMA_BITRATE_TYPE_MASK					= (uint)0xf << WMA_BITRATE_TYPE_SHIFT;	// bits [19-16]
	    /// <summary>
	    /// The bitrate type nibble starts at bit 16.
	    /// </summary>
	    private const int WMA_BITRATE_TYPE_SHIFT					= 16;
	
	    /// <summary>
	    /// Evaluates to 0x00010000. It decodes to wma_bitrate_type.k_cbr (1), which is also the
	    /// methodOption value that selects a CBR group.
	    /// </summary>
	    private const uint WMA_BITRATE_TYPE_CBR					= (uint)0x1 << WMA_BITRATE_TYPE_SHIFT;
	    /// <summary>
	    /// Evaluates to 0x00020000. It decodes to wma_bitrate_type.k_vbr (2), the methodOption
	    /// value for VBR.
	    /// </summary>
	    private const uint WMA_BITRATE_TYPE_VBR					= (uint)0x2 << WMA_BITRATE_TYPE_SHIFT;

	    /// <summary>
	    /// The 12-bit index allows at most 4096 presets per group.
	    /// </summary>
	    private const uint WMA_CONFIG_INDEX_MASK					= (uint)0xfff << WMA_CONFIG_INDEX_SHIFT;// bits [11-0]
	    /// <summary>
	    /// The position field has no shift. A uid's low 12 bits are therefore its zero-based
	    /// position in its group's array, and get_config_by_uid uses them directly as an array
	    /// index.
	    /// </summary>
	    private const int WMA_CONFIG_INDEX_SHIFT					= 0;

        // high-level UID's
	    private const uint UID_STD_1PASS_CBR						= WMA_MODE_WMA_STD	+ WMA_PASS_INFO_1PASS + WMA_BITRATE_TYPE_CBR;
	    /// <summary>
	    /// Evaluates to 0x00120000. Each table row adds WMA_SETTINGS_V1 plus its own position, so
	    /// the sixth VBR row (position 5) gets uid 0x10120005.
	    /// </summary>
	    private const uint UID_STD_1PASS_VBR						= WMA_MODE_WMA_STD	+ WMA_PASS_INFO_1PASS + WMA_BITRATE_TYPE_VBR;
	    /// <summary>
	    /// Evaluates to 0x00220000, which combines the two-pass and VBR nibbles with standard mode
	    /// 0.
	    /// </summary>
	    private const uint UID_STD_2PASS_VBR						= WMA_MODE_WMA_STD	+ WMA_PASS_INFO_2PASS + WMA_BITRATE_TYPE_VBR;
	
	    /// <summary>
	    /// Evaluates to 0x01110000. Adding WMA_SETTINGS_V1 and position 5 gives 0x11110005, the uid
	    /// of the 44.1 kHz 5.1-channel 768000 bps preset.
	    /// </summary>
	    private const uint UID_PRO_1PASS_CBR						= WMA_MODE_WMA_PRO	+ WMA_PASS_INFO_1PASS + WMA_BITRATE_TYPE_CBR;
	    /// <summary>
	    /// Evaluates to 0x01120000. Professional one-pass VBR rows therefore run from 0x11120000 to
	    /// 0x11120020 (positions 0 to 32).
	    /// </summary>
	    private const uint UID_PRO_1PASS_VBR						= WMA_MODE_WMA_PRO	+ WMA_PASS_INFO_1PASS + WMA_BITRATE_TYPE_VBR;
	    /// <summary>
	    /// Evaluates to 0x01220000: professional mode, two pass, VBR.
	    /// </summary>
	    private const uint UID_PRO_2PASS_VBR						= WMA_MODE_WMA_PRO	+ WMA_PASS_INFO_2PASS + WMA_BITRATE_TYPE_VBR;
	    
        /// <summary>
        /// Evaluates to 0x02110000: lossless mode, one pass, CBR. No table row carries this prefix.
        /// </summary>
        private const uint UID_LLM_1PASS_CBR						= WMA_MODE_WMA_LLM	+ WMA_PASS_INFO_1PASS + WMA_BITRATE_TYPE_CBR;
	    /// <summary>
	    /// Evaluates to 0x02120000. The seven lossless rows take positions 0 to 6 on top of this
	    /// prefix and WMA_SETTINGS_V1.
	    /// </summary>
	    private const uint UID_LLM_1PASS_VBR						= WMA_MODE_WMA_LLM	+ WMA_PASS_INFO_1PASS + WMA_BITRATE_TYPE_VBR;
	    /// <summary>
	    /// Evaluates to 0x02220000: lossless mode, two pass, VBR.
	    /// </summary>
	    private const uint UID_LLM_2PASS_VBR						= WMA_MODE_WMA_LLM	+ WMA_PASS_INFO_2PASS + WMA_BITRATE_TYPE_VBR;
 
	    // WMA configurations
        /// <summary>
        /// WMA Standard - 1-pass CBR
        /// </summary>
        private static wma_config[] k_wma_standard_1pass_cbr =
	    new wma_config[] {
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 1, 8000,	5000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR +  0), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass, 	wma_bitrate_type.k_cbr, 1, 8000,	6000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR +  1), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 1, 8000,	8000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR +  2), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 8000,	12000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR +  3),
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 1, 11025,	8000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR +  4), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 1, 11025,	10000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR +  5), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 1, 16000,	10000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR +  6), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 1, 16000,	12000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR +  7), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 1, 16000,	16000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR +  8), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 16000,	16000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR +  9), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 16000,	20000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 10), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 1, 22050,	16000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 11), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 1, 22050,	20000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 12), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 22050,	20000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 13), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 22050,	22000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 14), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 22050,	32000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 15), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 1, 32000,	20000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 16), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 32000,	32000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 17), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 32000,	40000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 18), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 32000,	48000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 19), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 1, 44100,	20000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 20), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 1, 44100,	32000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 21), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 1, 44100,	48000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 22), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 44100,	32000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 23), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 44100,	48000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 24), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 44100,	64000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 25), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 44100,	80000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 26), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 44100,	96000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 27), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 44100,	128000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 28), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 44100,	160000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 29), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 44100,	192000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 30), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 44100,	256000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 31), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 44100,	320000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 32), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 48000,	63000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 33), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 48000,	64000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 34), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 48000,	95000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 35), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 48000,	96000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 36), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 48000,	127000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 37),
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 48000,	128000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 38),
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 48000,	160000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 39), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 48000,	191000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 40), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 48000,	192000,		0,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_CBR + 41)	};
        
        /// <summary>
        /// WMA Standard - 1-pass VBR
        /// </summary>
        private static wma_config[] k_wma_standard_1pass_vbr =
	    new wma_config[] {
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 44100,	0,			10,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_VBR +  0), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 44100,	0,			25,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_VBR +  1), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 44100,	0,			50,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_VBR +  2), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 44100,	0,			75,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_VBR +  3), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 44100,	0,			90,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_VBR +  4), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 44100,	0,			98,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_VBR +  5), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 48000,	0,			90,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_VBR +  6), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 48000,	0,			98,	16,	WMA_SETTINGS_V1 + UID_STD_1PASS_VBR +  7)	};

        /// <summary>
        /// WMA Standard - 2-pass VBR
        /// </summary>
        private static wma_config[] k_wma_standard_2pass_vbr =
	    new wma_config[] {
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 44100,	192000,	0,	16,	WMA_SETTINGS_V1 + UID_STD_2PASS_VBR +  1), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 44100,	160000,	0,	16,	WMA_SETTINGS_V1 + UID_STD_2PASS_VBR +  2), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 44100,	128000,	0,	16,	WMA_SETTINGS_V1 + UID_STD_2PASS_VBR +  3), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 44100,	96000,	0,	16,	WMA_SETTINGS_V1 + UID_STD_2PASS_VBR +  4), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 44100,	64000,	0,	16,	WMA_SETTINGS_V1 + UID_STD_2PASS_VBR +  5), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 44100,	48000,	0,	16,	WMA_SETTINGS_V1 + UID_STD_2PASS_VBR +  6), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 48000,	192000,	0,	16,	WMA_SETTINGS_V1 + UID_STD_2PASS_VBR +  7), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 48000,	128000,	0,	16,	WMA_SETTINGS_V1 + UID_STD_2PASS_VBR +  8), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 48000,	96000,	0,	16,	WMA_SETTINGS_V1 + UID_STD_2PASS_VBR +  9), 
		    new wma_config(	wma_format.k_wma_v2, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 48000,	64000,	0,	16,	WMA_SETTINGS_V1 + UID_STD_2PASS_VBR + 10)	};
        
        /// <summary>
        /// WMA Professional - 1-pass CBR
        /// </summary>
        private static wma_config[] k_wma_professional_1pass_cbr =
	    new wma_config[] {
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 44100,	440000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR +  0), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 44100,	384000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR +  1), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 44100,	256000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR +  2), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 44100,	192000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR +  3), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 44100,	128000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR +  4), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 44100,	768000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR +  5), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 44100,	640000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR +  6), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 44100,	440000,	0,	16,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR +  7), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 44100,	440000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR +  8), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 44100,	384000,	0,	16,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR +  9), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 44100,	384000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 10), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 44100,	256000,	0,	16,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 11), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 44100,	256000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 12), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 44100,	192000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 13), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 44100,	192000,	0,	16,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 14), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 44100,	128000,	0,	16,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 15), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 44100,	128000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 16), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 48000,	440000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 17), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 48000,	384000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 18), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 48000,	256000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 19), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 48000,	192000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 20), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 48000,	191000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 21), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 48000,	128000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 22), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 48000,	127000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 23), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 48000,	768000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 24), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 48000,	640000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 25), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 48000,	440000,	0,	16,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 26), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 48000,	440000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 27), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 48000,	384000,	0,	16,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 28), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 48000,	384000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 29), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 48000,	383000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 30), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 48000,	256000,	0,	16,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 31), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 48000,	256000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 32), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 48000,	255000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 33), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 48000,	192000,	0,	16,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 34), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 48000,	192000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 35), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 48000,	191000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 36), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 48000,	128000,	0,	16,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 37), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 48000,	128000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 38), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 8, 48000,	768000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 39), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 8, 48000,	384000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 40), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 88200,	440000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 41), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 88200,	384000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 42), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 88200,	256000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 43), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 88200,	192000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 44), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 88200,	128000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 45), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 96000,	440000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 46), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 96000,	384000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 47), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 96000,	256000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 48), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 96000,	192000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 49), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 2, 96000,	128000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 50), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 96000,	768000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 51), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 96000,	640000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 52), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 96000,	440000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 53), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 96000,	384000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 54), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 96000,	256000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 55), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 96000,	192000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 56), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 6, 96000,	128000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 57), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_cbr, 8, 96000,	768000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_CBR + 58)	};
        
        /// <summary>
        /// WMA Professional - 1-pass VBR
        /// </summary>
        private static wma_config[] k_wma_professional_1pass_vbr =
	    new wma_config[] {
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 44100,	0,	10,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR +  0), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 44100,	0,	25,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR +  1), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 44100,	0,	50,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR +  2), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 44100,	0,	75,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR +  3), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 44100,	0,	90,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR +  4), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 44100,	0,	98,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR +  5), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 6, 44100,	0,	10,	16,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR +  6), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 6, 44100,	0,	25,	16,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR +  7), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 6, 44100,	0,	50,	16,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR +  8), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 6, 44100,	0,	75,	16,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR +  9), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 6, 44100,	0,	90,	16,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 10), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 6, 44100,	0,	98,	16,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 11), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 48000,	0,	10,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 12), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 48000,	0,	25,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 13), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 48000,	0,	50,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 14), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 48000,	0,	75,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 15), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 48000,	0,	90,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 16), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 48000,	0,	98,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 17),	
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 6, 48000,	0,	10,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 18), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 6, 48000,	0,	25,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 19), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 6, 48000,	0,	50,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 20), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 6, 48000,	0,	75,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 21), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 6, 48000,	0,	90,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 22), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 6, 48000,	0,	98,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 23), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 88200,	0,	75,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 24), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 88200,	0,	90,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 25), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 88200,	0,	98,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 26), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 96000,	0,	75,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 27), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 96000,	0,	90,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 28), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 96000,	0,	98,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 29), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 6, 96000,	0,	75,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 30), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 6, 96000,	0,	90,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 31), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 6, 96000,	0,	98,	24,	WMA_SETTINGS_V1 + UID_PRO_1PASS_VBR + 32)	};

        /// <summary>
        /// WMA Professional - 2-pass VBR
        /// </summary>
        private static wma_config[] k_wma_professional_2pass_vbr =
	    new wma_config[] {
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 44100,	440000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR +  0), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 44100,	384000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR +  1), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 44100,	256000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR +  2), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 44100,	192000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR +  3), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 44100,	128000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR +  4), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 44100,	768000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR +  5), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 44100,	640000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR +  6), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 44100,	440000,	0,	16,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR +  7), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 44100,	384000,	0,	16,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR +  8), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 44100,	256000,	0,	16,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR +  9), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 44100,	192000,	0,	16,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 10), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 44100,	128000,	0,	16,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 11), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 48000,	440000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 12), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 48000,	384000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 13), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 48000,	256000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 14), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 48000,	192000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 15), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 48000,	128000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 16), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 48000,	768000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 17), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 48000,	640000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 18), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 48000,	440000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 19), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 48000,	384000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 20), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 48000,	256000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 21), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 48000,	192000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 22), 
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 48000,	128000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 23),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 88200,	440000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 24),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 88200,	384000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 25),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 88200,	256000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 26),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 88200,	192000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 27),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 88200,	128000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 28),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 48000,	440000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 29),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 48000,	384000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 30),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 48000,	256000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 31),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 48000,	192000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 32),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 2, 48000,	128000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 33),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 48000,	768000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 34),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 48000,	640000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 35),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 48000,	440000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 36),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 48000,	384000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 37),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 48000,	256000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 38),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 48000,	192000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 39),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_two_pass,	wma_bitrate_type.k_vbr, 6, 48000,	128000,	0,	24,	WMA_SETTINGS_V1 + UID_PRO_2PASS_VBR + 40)	};

        /// <summary>
        /// WMA Lossless - 1-pass VBR
        /// </summary>
        private static wma_config[] k_wma_lossless_1pass_vbr =
	    new wma_config[] {
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 44100,	1152000,	100, 16,	WMA_SETTINGS_V1 + UID_LLM_1PASS_VBR +  0),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 44100,	1152000,	100, 24,	WMA_SETTINGS_V1 + UID_LLM_1PASS_VBR +  1),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 48000,	1152000,	100, 24,	WMA_SETTINGS_V1 + UID_LLM_1PASS_VBR +  2),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 6, 48000,	1152000,	100, 24,	WMA_SETTINGS_V1 + UID_LLM_1PASS_VBR +  3),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 88200,	1152000,	100, 24,	WMA_SETTINGS_V1 + UID_LLM_1PASS_VBR +  4),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 2, 96000,	1152000,	100, 24,	WMA_SETTINGS_V1 + UID_LLM_1PASS_VBR +  5),
		    new wma_config(	wma_format.k_wma_v3, wma_pass_info.k_one_pass,	wma_bitrate_type.k_vbr, 6, 96000,	1152000,	100, 24,	WMA_SETTINGS_V1 + UID_LLM_1PASS_VBR +  6)		};

        /// <summary>
        /// WMA Configurations - Standard
        /// </summary>
        private static wma_config_group[] k_wma_standard_configs =
	    new wma_config_group[] {
		    new wma_config_group(	42,	k_wma_standard_1pass_cbr,	"One pass, constant bit rate (CBR)"),
		    new wma_config_group(	 8,	k_wma_standard_1pass_vbr,	"One pass, variable bit rate (VBR)"),
			new wma_config_group(	-1,	null,						"Two pass, variable bit rate (VBR)"),
            new wma_config_group(   -1, null,                       "")  
	    };

        
        /// <summary>
        /// WMA Configurations - Professional
        /// </summary>
        private static wma_config_group[] k_wma_professional_configs =
	    new wma_config_group[] {
		    new wma_config_group(	59,	k_wma_professional_1pass_cbr,	"One pass, constant bit rate (CBR)"),
		    new wma_config_group(	33,	k_wma_professional_1pass_vbr,	"One pass, variable bit rate (VBR)"),
		    new wma_config_group(	-1,	null,							"Two pass, variable bit rate (VBR)"),
            new wma_config_group(   -1, null,                           "")
	    };

        /// <summary>
        /// WMA Configurations - Lossless
        /// </summary>
        private static wma_config_group[] k_wma_lossless_configs =
	    new wma_config_group[] {
		    new wma_config_group(	 0,	 null,						    "One pass, constant bit rate (CBR)"),
		    new wma_config_group(	 7,	 k_wma_lossless_1pass_vbr,	    "One pass, variable bit rate (VBR)"),
            new wma_config_group(   -1, null,                           "Two pass, variable bit rate (VBR)"),
            new wma_config_group(   -1, null,                           "")
        };

        /// <summary>
        /// WMA Version 1 Configurations
        /// </summary>
        private static wma_format_list[] k_wma_configs_v1 =
	    new wma_format_list[] {
		    new wma_format_list(	k_wma_standard_configs,		wma_mode.k_wma_mode_standard,		"WMA 9 Standard"),
		    new wma_format_list(	k_wma_professional_configs,	wma_mode.k_wma_mode_professional,	"WMA 9 Professional"),
		    new wma_format_list(	k_wma_lossless_configs,		wma_mode.k_wma_mode_lossless,		"WMA 9 Lossless"),
		    new wma_format_list(	null,						wma_mode.k_wma_mode_invalid,		"")
	    };
        #endregion

        #region privates inits
        #region format enums

        /// <summary>
        /// The values are the integers stored in versionOption and written into the mode nibble of
        /// a uid. k_wma_mode_invalid (-1) has no preset array, so get_config_groups_by_mode returns
        /// null for it.
        /// </summary>
        public enum wma_mode
        {
            k_wma_mode_invalid = -1,
            /// <summary>
            /// 0 selects k_wma_standard_configs in get_config_groups_by_mode.
            /// </summary>
            k_wma_mode_standard = 0x00,
            /// <summary>
            /// 1 selects k_wma_professional_configs.
            /// </summary>
            k_wma_mode_professional = 0x01,
            /// <summary>
            /// 2 selects k_wma_lossless_configs.
            /// </summary>
            k_wma_mode_lossless = 0x02
        };

        /// <summary>
        /// The codec format recorded in each preset. The config_mode_is_* helpers use it, together
        /// with bitrate and quality, to name a preset's mode in descriptions.
        /// </summary>
        public enum wma_format
        {
            /// <summary>
            /// Every standard-table row uses this value, and config_mode_is_standard tests only for
            /// it.
            /// </summary>
            k_wma_v2 = 0x00000002,	// WMA 9
	        /// <summary>
	        /// Professional and lossless rows share this value. Bitrate or quality then separates
	        /// them in config_mode_is_professional and config_mode_is_lossless.
	        /// </summary>
	        k_wma_v3 = 0x00000003	// WMA 9 Professional and Lossless
        };

        /// <summary>
        /// The values match the pass info nibble in a uid, so decoding is a direct cast.
        /// </summary>
        public enum wma_pass_info
        {
            k_one_pass = 0x1,
            k_two_pass = 0x2
        };

        /// <summary>
        /// The values match the bitrate type nibble and the methodOption integers. Subtracting 1
        /// gives the group position: 0 for CBR, 1 for VBR.
        /// </summary>
        public enum wma_bitrate_type
        {
            k_cbr = 0x1,
            k_vbr = 0x2
        };
        #endregion

        #region structs
        /// <summary>
        /// One encoder preset. The constructor takes its parameters in the same order as the
        /// columns of the static tables, so each table row reads left to right as format, pass,
        /// rate type, channels, sample rate, bit rate, quality, bit depth, uid.
        /// </summary>
        public class wma_config
        {
            public wma_format m_wma_format;
            public wma_pass_info m_wma_pass_info;
            public wma_bitrate_type m_wma_bitrate_type;
            /// <summary>
            /// Channel count. write_config_description names 1, 2, 6 and 8 channels and prints any
            /// other count as a number.
            /// </summary>
            public uint m_num_channels;
            /// <summary>
            /// Sample rate in hertz. Descriptions divide it by 1000.0, so 44100 shows as 44.1 kHz.
            /// </summary>
            public uint m_sample_rate;
            /// <summary>
            /// Bit rate in bits per second; descriptions show it divided by 1000. It is 0 in the
            /// one-pass VBR quality rows. The value 1152000 marks a lossless preset in
            /// config_mode_is_lossless.
            /// </summary>
            public uint m_bit_rate;
            /// <summary>
            /// Quality level, 0 for bitrate-driven rows. Any nonzero value makes descriptions show
            /// Q= instead of kbps. A value of 100 is treated as lossless.
            /// </summary>
            public uint m_quality;
            /// <summary>
            /// Bits per sample, printed as the last part of a description.
            /// </summary>
            public uint m_bit_depth;
            /// <summary>
            /// Packed uid. It matches the row's position within its array for every row that a
            /// group array references.
            /// </summary>
            public uint m_config_uid;

            /// <summary>
            /// Plain field-by-field copy with no validation. Argument values pass through
            /// unchanged.
            /// </summary>
            public wma_config(wma_format i_wma_format,
            wma_pass_info i_wma_pass_info,
            wma_bitrate_type i_wma_bitrate_type,
	        uint i_num_channels,
	        uint i_sample_rate,
	        uint i_bit_rate,
	        uint i_quality,
	        uint i_bit_depth,
	        uint i_config_uid)
            {
                m_wma_format = i_wma_format;
                m_wma_pass_info = i_wma_pass_info;
                m_wma_bitrate_type = i_wma_bitrate_type;
    	        m_num_channels = i_num_channels;
    	        m_sample_rate = i_sample_rate;
    	        m_bit_rate = i_bit_rate;
    	        m_quality = i_quality;
    	        m_bit_depth = i_bit_depth;
                m_config_uid = i_config_uid;
            }
        }

        /// <summary>
        /// WMA Config Group
        /// </summary>
        public class wma_config_group
        {
            /// <summary>
            /// Number of usable entries in m_wma_configs. get_config_by_uid uses it as the upper
            /// bound for an index. It is -1 or 0 when the array is null, so no index passes the
            /// bound.
            /// </summary>
            public int m_num_configs;
            /// <summary>
            /// Preset array for this group. It may be null, so callers test it before iterating.
            /// </summary>
            public wma_config[] m_wma_configs;
            /// <summary>
            /// Human-readable group label. None of the methods shown here read it.
            /// </summary>
            public string m_description;

            /// <summary>
            /// Stores the count, array and label as given. The count is not checked against the
            /// array length, so the tables must keep them equal (42, 8, 59, 33 and 7 in the
            /// populated groups).
            /// </summary>
            public wma_config_group(int i_num_configs, wma_config[] i_wma_configs, string i_description)
            {
                m_num_configs = i_num_configs;
                m_wma_configs = i_wma_configs;
                m_description = i_description;
            }

            /// <summary>
            /// Linear search returning the first preset whose uid equals id, or null if none does.
            /// foreach over a null array throws NullReferenceException, so set_config_uid checks
            /// m_wma_configs for null before calling this.
            /// </summary>
            public wma_config WmaConfigByUid(uint id)
            {
                foreach (wma_config config in m_wma_configs)
                {
                    if (config.m_config_uid == id)
                    {
                        return config;
                    }
                }
                // Reached when no entry matches. Callers treat null as "selection not in this
                // group".
                return null;
            }
        }

        /// <summary>
        /// WMA format and configuration list
        /// </summary>
        public class wma_format_list
        {
            /// <summary>
            /// Groups for one mode, indexed the same way as the per-mode config arrays above.
            /// </summary>
            public wma_config_group[] m_wma_config_list;
            /// <summary>
            /// Mode this list belongs to. The terminating entry uses k_wma_mode_invalid with a null
            /// list.
            /// </summary>
            public wma_mode m_wma_mode;
            public string m_description;

            public wma_format_list(wma_config_group[] i_wma_config_list, wma_mode i_wma_mode, string i_description)
            {
                m_wma_config_list = i_wma_config_list;
                m_wma_mode = i_wma_mode;
                m_description = i_description;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Option holding the packed preset uid under the key "setting_id". It is the single value
        /// the rest of the options are derived from and written back to.
        /// </summary>
        private Option dataOption;

        /// <summary>
        /// set when configuration is determined
        /// </summary>
        private int index_in_config_group;

        /// <summary>
        /// Option "wma_version"; its integer value is a wma_mode.
        /// </summary>
        private Option versionOption;

        /// <summary>
        /// Option "wma_method"; its integer value is a wma_bitrate_type (1 CBR, 2 VBR), which
        /// doubles as a one-based group position.
        /// </summary>
        private Option methodOption;

        /// <summary>
        /// Option "wma_settings". Each item's value is a preset uid, and the items are listed in
        /// table order.
        /// </summary>
        private Option settingsOption;

        #region initialization
        /// <summary>
        /// Passes everything to the base class. Option lookups are deferred to
        /// PerformPostInitialization, so the Option fields stay null until that runs.
        /// </summary>
        public WindowsMediaAudioEncoder(ConfigurationManager configurationManager, String id, guisGui guiInstance, info infoInstance)
            : base(configurationManager, id, guiInstance, infoInstance)
        {
        }
        #endregion

        /// <summary>
        /// Completes setup in a fixed order. The base runs first, then the four options are looked
        /// up, the settings list is built from the current version and method, and finally the
        /// stored uid is decoded to restore the matching selections. Building the list selects its
        /// first item, which is why decoding the stored uid has to come after it.
        /// </summary>
        public override void PerformPostInitialization()
        {
            base.PerformPostInitialization();
            // The option keys must exist in Options. Every later method dereferences these fields
            // without a null check.
            dataOption = Options["setting_id"];
            versionOption = Options["wma_version"];
            methodOption = Options["wma_method"];
            settingsOption = Options["wma_settings"];

            // Fills the settings list for the current version and method, so the list exists
            // before the stored uid picks an entry from it.
            UpdateSettingsOptionItems();

            // Decoding the uid also writes versionOption and methodOption inside
            // get_config_by_uid. Example: 0x10110005 sets version 0 and method 1, and returns the
            // mono 11025 Hz 10000 bps preset.
            wma_config config = get_config_by_uid((uint)dataOption.Value.IntegerValue);
            if (config != null)
            {
                // Writes the method and settings values directly from the decoded preset, so the
                // selection follows the stored uid rather than the first list item.
                methodOption.SetValue((int)config.m_wma_bitrate_type);
                settingsOption.SetValue(config.m_config_uid);
            }
        }

        /// <summary>
        /// Rebuilds the settings option's items from the group chosen by the current version and
        /// method. The pass count is always one pass and the settings version always V1. Items are
        /// added in array order, so an item's position equals the low 12 bits of its uid.
        /// </summary>
        void UpdateSettingsOptionItems()
        {
            // versionOption is cast to wma_mode and methodOption to wma_bitrate_type. For example,
            // version 2 with method 1 (lossless CBR) yields no group.
            wma_config_group config_group = get_config_list((wma_mode)versionOption.Value.IntegerValue,
                (wma_bitrate_type)methodOption.Value.IntegerValue,
                wma_pass_info.k_one_pass, WMA_SETTINGS_V1);

            // Existing items are removed before the lookup result is checked. If no group matches,
            // the list is left empty.
            settingsOption.OptionItems.Clear();

            if (config_group != null)
            {
                // With one pass requested, every group get_config_list can return here has a
                // non-null array, so this loop never runs over null.
                foreach (wma_config config in config_group.m_wma_configs)
                {
                    OptionItem oi = new OptionItem(settingsOption);
                    // The item value is the preset uid, not its position. set_config_uid relies on
                    // this when it calls WmaConfigByUid.
                    oi.Value.SetValue((int)config.m_config_uid);
                    // The long format is used, so item titles include mode, pass count and rate
                    // type.
                    oi.Title = write_config_description(config, true);
                    settingsOption.OptionItems.Add(oi);
                }

                // Selects the first preset and also makes it the default. This relies on the group
                // having at least one entry; the smallest returned group has 7.
                settingsOption.SetValue(settingsOption.OptionItems[0].Value.Value);
                settingsOption.DefaultValue = settingsOption.OptionItems[0].Value;
            }
        }
  
        /// <summary>
        /// Keeps dataOption and the three selector options consistent after the base class handles
        /// the change. A version or method change rebuilds the list and stores a new uid. A
        /// settings change stores a new uid. A direct uid change is decoded back into the
        /// selectors.
        /// </summary>
        public override void ValueChanged(Option changedOption)
        {
            base.ValueChanged(changedOption);

            // Changing version or method can change the set of valid presets, so the list is
            // rebuilt before the uid is computed.
            if (changedOption == versionOption || changedOption == methodOption)
            {
                UpdateSettingsOptionItems();
                // A result of 0 means the selected settings value was not found in the group, and
                // dataOption keeps its previous uid.
                if (set_config_uid() != 0)
                {
                    dataOption.SetValue(set_config_uid());
                }
            }
            else if (changedOption == settingsOption)
            {
                // The list is unchanged here, so only the uid needs recomputing from the new
                // selection.
                if (set_config_uid() != 0)
                {
                    dataOption.SetValue(set_config_uid());
                }
            }
            else if (changedOption == dataOption)
            {
                // A uid that does not resolve to a preset leaves method and settings as they were.
                // get_config_by_uid will already have written versionOption, and methodOption
                // whenever a group matched.
                wma_config config = get_config_by_uid((uint)dataOption.Value.IntegerValue);
                if (config != null)
                {
                    methodOption.SetValue((int)config.m_wma_bitrate_type);
                    settingsOption.SetValue(config.m_config_uid);
                }
            }
        }

        /// <summary>
        /// Maps a mode to its group array and returns null for any other value, including
        /// k_wma_mode_invalid. The version argument is accepted but not used in the selection.
        /// </summary>
        private wma_config_group[] get_config_groups_by_mode(wma_mode a_wma_mode, uint a_config_version)
        {
            switch (a_wma_mode)
            {
                case wma_mode.k_wma_mode_standard:
                    return k_wma_standard_configs;
                case wma_mode.k_wma_mode_professional:
                    return k_wma_professional_configs;
                case wma_mode.k_wma_mode_lossless:
                    return k_wma_lossless_configs;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Picks one group from the mode's array using the rate type and pass count, and records
        /// that group's position in index_in_config_group as a side effect. It returns null for any
        /// settings version other than V1, for an unknown mode, or for a combination not handled
        /// below.
        /// </summary>
        private wma_config_group get_config_list(wma_mode a_wma_mode, wma_bitrate_type a_wma_bitrate_type, wma_pass_info a_wma_pass_info, uint a_config_version)
        {
            // Only version-1 settings are understood. Every caller in this class passes
            // WMA_SETTINGS_V1.
            if (WMA_SETTINGS_V1 == a_config_version)
            {
                wma_config_group[] wma_config_groups = get_config_groups_by_mode(a_wma_mode, WMA_SETTINGS_V1);

                // This exits early for invalid modes before the switch. The default branch below
                // covers the same case.
                if (null == wma_config_groups)
                {
                    return null;
                }

                switch (a_wma_mode)
                {
                    case wma_mode.k_wma_mode_standard:
                        if (wma_bitrate_type.k_cbr == a_wma_bitrate_type)
                        {
                            if (wma_pass_info.k_one_pass == a_wma_pass_info)
                            {
                                // The recorded position is the group's index in the mode array.
                                // get_config_by_uid turns it into a methodOption value by adding
                                // 1, so 0 becomes 1 (CBR).
                                index_in_config_group = 0;
                                return k_wma_standard_configs[0];
                            }
                        }
                        else if (wma_bitrate_type.k_vbr == a_wma_bitrate_type)
                        {
                            if (wma_pass_info.k_one_pass == a_wma_pass_info)
                            {
                                // Position 1 becomes methodOption 2, which is the VBR value.
                                index_in_config_group = 1;
                                return k_wma_standard_configs[1];
                            }
                            else if (wma_pass_info.k_two_pass == a_wma_pass_info)
                            {
                                // Two-pass VBR maps to position 3 in the mode array.
                                index_in_config_group = 3;
                                return k_wma_standard_configs[3];
                            }
                        }
                        break;
                    case wma_mode.k_wma_mode_professional:
                        if (wma_bitrate_type.k_cbr == a_wma_bitrate_type)
                        {
                            if (wma_pass_info.k_one_pass == a_wma_pass_info)
                            {
                                // Professional groups follow the same layout as standard: position
                                // 0 is one-pass CBR and position 1 is one-pass VBR.
                                index_in_config_group = 0;
                                return k_wma_professional_configs[0];
                            }
                        }
                        else if (wma_bitrate_type.k_vbr == a_wma_bitrate_type)
                        {
                            if (wma_pass_info.k_one_pass == a_wma_pass_info)
                            {
                                index_in_config_group = 1;
                                return k_wma_professional_configs[1];
                            }
                            else if (wma_pass_info.k_two_pass == a_wma_pass_info)
                            {
                                index_in_config_group = 3;
                                return k_wma_professional_configs[3];
                            }
                        }
                        break;
                    case wma_mode.k_wma_mode_lossless:
                        // Lossless only supports one-pass VBR. Any other combination falls through
                        // to break and returns null.
                        if (wma_bitrate_type.k_vbr == a_wma_bitrate_type && wma_pass_info.k_one_pass == a_wma_pass_info)
                        {
                            // Position 1 makes methodOption 2 (VBR) after decoding, matching the
                            // rate type of every lossless row.
                            index_in_config_group = 1;
                            return k_wma_lossless_configs[1];

                        }
                        break;
                    // Unreachable for values that passed the null check above, since
                    // get_config_groups_by_mode only returns non-null for the three handled modes.
                    default:
                        return null;
                }
                
            }
            return null;
        }

        /// <summary>
        /// Splits a uid into its fields, updates versionOption and methodOption from them, and
        /// returns the preset at the uid's position, or null. Example: 0x11120006 gives mode 1,
        /// VBR, one pass, group k_wma_professional_configs[1], and index 6. That returns the
        /// 5.1-channel 44.1 kHz Q=10 preset.
        /// </summary>
        private wma_config get_config_by_uid(uint a_uid)
        {
            // The settings version nibble is not checked here; the lookup below always assumes V1.
            wma_mode wma_mode = (wma_mode)((a_uid & WMA_MODE_MASK) >> WMA_MODE_SHIFT);
            // Version is written before any validation, so even a uid that resolves to nothing
            // changes the selected mode.
            versionOption.SetValue((int)wma_mode);
            // Any nibble value is accepted by the cast. Values other than 1 and 2 match no branch
            // in get_config_list and give a null group.
            wma_bitrate_type wma_bitrate_type = (wma_bitrate_type)((a_uid & WMA_BITRATE_TYPE_MASK) >> WMA_BITRATE_TYPE_SHIFT);
            wma_pass_info wma_pass_info = (wma_pass_info)((a_uid & WMA_PASS_INFO_MASK) >> WMA_PASS_INFO_SHIFT);
            // This call sets index_in_config_group when a group matches, and the next line reads
            // it.
            wma_config_group wma_config_group = get_config_list(wma_mode,
                wma_bitrate_type, wma_pass_info, WMA_SETTINGS_V1);
            // Runs whether or not a group was found. When none was, it reuses the position from an
            // earlier lookup.
            methodOption.SetValue(index_in_config_group + 1);

            // A null group skips the settingsOption update and returns null.
            if (wma_config_group != null)
            {
                // The low 12 bits give a value from 0 to 4095. Masking a uint keeps it
                // non-negative, so only the upper bound needs checking.
                int index = (int)(a_uid & WMA_CONFIG_INDEX_MASK);
                // Writes the settings option only when its current integer differs from the index,
                // which avoids a redundant SetValue call.
                if (settingsOption.Value.IntegerValue != index)
                {
                    settingsOption.SetValue(index);
                }
                // Bounds the index by the group's stored count. A uid such as 0x10110030 (index
                // 48) in the 42-entry standard CBR group returns null instead of throwing.
                if (index < wma_config_group.m_num_configs)
                {
                    return wma_config_group.m_wma_configs[index];
                }
            }
            // Null covers an unknown mode or rate type, an unsupported pass count, and an
            // out-of-range index.
            return null;
        }

        /// <summary>
        /// Builds a uid from the current version, method and settings options, or returns 0 if the
        /// selected settings uid is not in the group. Example: version 1, method 2 and the item at
        /// position 3 give 0x01000000 + 0x10000000 + 0x00020000 + 0x00100000 + 3 = 0x11120003,
        /// which is the uid stored in that item.
        /// </summary>
        uint set_config_uid()
        {
            // save off the wma mode settings
            uint mode = (uint)versionOption.Value.IntegerValue;
            // The mode is assumed to be 0, 1 or 2. Other values make this array null, and the next
            // indexing step dereferences it.
            wma_config_group[] wma_config_groups = get_config_groups_by_mode((wma_mode)mode, WMA_SETTINGS_V1);
            // The mode goes into bits 27-24 first, and the other fields are added on top. The
            // fields occupy separate bit ranges, so the additions behave like bitwise ORs.
            uint uid = mode << WMA_MODE_SHIFT;
            // The method value is treated as a one-based group position: 1 selects the CBR group
            // and 2 the VBR group.
            wma_config_group wma_config_group = wma_config_groups[methodOption.Value.IntegerValue - 1];
            
            // CBR and one pass are the fallbacks used when the group has no preset array.
            wma_bitrate_type wma_bitrate_type = new wma_bitrate_type();
            wma_bitrate_type = wma_bitrate_type.k_cbr;
            wma_pass_info wma_pass_info = new wma_pass_info();
            wma_pass_info = wma_pass_info.k_one_pass;
            // This guards WmaConfigByUid, which would throw on a null array.
            if (null != wma_config_group.m_wma_configs)
            {
                // The settings option's value is an item value, which is a full uid, so it is
                // matched against each preset's m_config_uid.
                wma_config wma_config = wma_config_group.WmaConfigByUid((uint)settingsOption.Value.IntegerValue);
                // The selected uid does not belong to this group, for example right after a mode
                // change before the list is rebuilt. The method returns 0, which callers skip.
                if (null == wma_config)
                {
                    return 0;
                }

                // cache bitrate_type and pass info for generating config id
                wma_bitrate_type = wma_config.m_wma_bitrate_type;
                // The rate type and pass count come from the matched preset, not from
                // methodOption, so the uid reflects the preset itself.
                wma_pass_info = wma_config.m_wma_pass_info;
            }

            // Adding the version bit keeps the result nonzero, so it cannot be confused with the 0
            // failure value.
            uid += WMA_SETTINGS_V1;
            uid += (uint)wma_bitrate_type << WMA_BITRATE_TYPE_SHIFT;
            uid += (uint)wma_pass_info << WMA_PASS_INFO_SHIFT;
            // The position comes from the list item index rather than the preset's stored uid. The
            // two agree because items are added in array order and each row's low bits equal its
            // position.
            uid += (uint)settingsOption.CurrentOptionItemIndex;

            return uid;
        }

        /// <summary>
        /// Builds a comma-separated label for a preset. The long format adds mode, pass count and
        /// rate type in front of the value part, channel layout and bit depth. Example: the first
        /// standard CBR row in long format gives "Standard, One pass, CBR, 5 kbps, 8.0 kHz, Mono,
        /// 16 bit". A null preset gives an empty string.
        /// </summary>
        string write_config_description(wma_config a_wma_config, bool a_use_long_format)
        {
	        string description = "";
	        if(a_wma_config != null && description != null)
	        {
		        // Only the long format names mode, pass and rate type. Settings list titles use
		        // it, so those fields always appear there.
		        if(a_use_long_format)
		        {
			        // The mode checks run in order: standard first, then professional, then
			        // lossless. A v3 preset with a bit rate above 1152000 and quality other than
			        // 100 matches none and gets no mode word.
			        if(config_mode_is_standard(a_wma_config))
			        {
				        description += "Standard, ";
			        }
			        else if(config_mode_is_professional(a_wma_config))
			        {
				        description += "Professional, ";
			        }
			        else if(config_mode_is_lossless(a_wma_config))
			        {
				        description += "Lossless, ";
			        }

			        // Pass and rate type words come straight from the enum fields, and each adds a
			        // trailing ", " for the next part.
			        if(wma_pass_info.k_one_pass == a_wma_config.m_wma_pass_info)
			        {
				        description += "One pass, ";
			        }
			        else if(wma_pass_info.k_two_pass == a_wma_config.m_wma_pass_info)
			        {
				        description += "Two pass, ";
			        }

			        if(wma_bitrate_type.k_cbr == a_wma_config.m_wma_bitrate_type)
			        {
				        description += "CBR, ";
			        }
			        else if(wma_bitrate_type.k_vbr == a_wma_config.m_wma_bitrate_type)
			        {
				        description += "VBR, ";
			        }
		        }

		        // Quality rows show Q= and bitrate rows show kbps, never both. A row with quality
		        // 0 and bit rate 0 would show "0 kbps".
		        if(a_wma_config.m_quality > 0)
		        {
			        // In the short format a quality of 100 prints "Lossless, " instead of "Q=100,
			        // ". The long format has already named the mode, so it prints Q=100.
			        if(100 == a_wma_config.m_quality && false == a_use_long_format)
			        {
				        description += "Lossless, ";
			        }
			        else
			        {
                        // Example: the first professional VBR row produces "Q=10, ".
                        description += string.Format("Q={0:d}, ", a_wma_config.m_quality);
			        }
		        }
		        else
		        {
                    // Integer division truncates the kbps figure: 63000 shows as 63 and 1152000 as
                    // 1152.
                    description += string.Format("{0:d} kbps, ", (a_wma_config.m_bit_rate / 1000));
		        }

                // Floating-point division keeps one decimal, so 44100 shows as 44.1 and 8000 as
                // 8.0. string.Format without a format provider uses the current culture's decimal
                // separator.
                description += string.Format("{0:F1} kHz, ", (a_wma_config.m_sample_rate / 1000.0));		
		
				// The tables use 1, 2, 6 and 8 channels, which get named layouts. Any other count
				// falls to the generic "N channels" text.
				if(1 == a_wma_config.m_num_channels)
				{
					description += "Mono, ";
				}
				else if(2 == a_wma_config.m_num_channels)
				{
					description += "Stereo, ";
				}
				else if(6 == a_wma_config.m_num_channels)
				{
					description += "5.1 Surround, ";
				}
				else if(8 == a_wma_config.m_num_channels)
				{
					description += "7.1 Surround, ";
				}
				else
				{
                    description += string.Format("{0:d} channels, ", a_wma_config.m_num_channels);
				}

                // Bit depth is the final part and has no trailing comma, so every non-null
                // description ends with "bit".
                description += string.Format("{0:d} bit", a_wma_config.m_bit_depth);
	        }
	        // The result is an empty string only when the preset is null.
	        return description;
        }

        /// <summary>
        /// A preset counts as standard purely by its v2 format.
        /// </summary>
        private bool config_mode_is_standard(wma_config a_wma_config)
        {
            return a_wma_config.m_wma_format == wma_format.k_wma_v2;
        }

        /// <summary>
        /// A v3 preset counts as professional when its bit rate is below 1152000. Lossless rows all
        /// use exactly 1152000, so they are excluded. The quality value is not checked here.
        /// </summary>
        private bool config_mode_is_professional(wma_config a_wma_config)
        {
            return (a_wma_config.m_wma_format == wma_format.k_wma_v3 && a_wma_config.m_bit_rate < 1152000);
        }

        /// <summary>
        /// A v3 preset counts as lossless when its bit rate is 1152000 or its quality is 100.
        /// Either condition alone is enough, and the lossless rows meet both.
        /// </summary>
        private bool config_mode_is_lossless(wma_config a_wma_config)
        {
            return ( (a_wma_config.m_wma_format == wma_format.k_wma_v3 && a_wma_config.m_bit_rate == 1152000) || (a_wma_config.m_wma_format == wma_format.k_wma_v3 && a_wma_config.m_quality == 100) );
        }
    }
}
