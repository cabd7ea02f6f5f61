#!/bin/sh
# Stand-in for the office printer's device: a CUPS backend (installed by stubs/start.sh as
# /usr/lib/cups/backend/office) that keeps every job it gets in the folder of its device URI,
# office:/FOLDER, as job-ID.pdf beside job-ID.options, the job's options (Duplex among them).
if [ $# -eq 0 ]; then
    echo 'file office "Unknown" "Office printer stand-in"'
    exit 0
fi
folder=${DEVICE_URI#office:}
printf '%s\n' "$5" > "$folder/job-$1.options"
if [ -n "$6" ]; then
    cat "$6" > "$folder/job-$1.pdf"
else
    cat > "$folder/job-$1.pdf"
fi
